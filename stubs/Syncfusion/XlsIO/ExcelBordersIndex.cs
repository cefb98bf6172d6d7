// Stand-in for Syncfusion.XlsIO.ExcelBordersIndex, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>The four edges of a cell.</summary>
    public enum ExcelBordersIndex
    {
        EdgeLeft,
        EdgeTop,
        EdgeBottom,
        EdgeRight
    }
}
