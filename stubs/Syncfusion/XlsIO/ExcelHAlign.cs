// Stand-in for Syncfusion.XlsIO.ExcelHAlign, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Horizontal alignment of cells.</summary>
    public enum ExcelHAlign
    {
        HAlignLeft,
        HAlignCenter,
        HAlignRight
    }
}
