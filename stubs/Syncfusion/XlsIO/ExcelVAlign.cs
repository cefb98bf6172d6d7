// Stand-in for Syncfusion.XlsIO.ExcelVAlign, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Vertical alignment of cells.</summary>
    public enum ExcelVAlign
    {
        VAlignTop,
        VAlignCenter
    }
}
