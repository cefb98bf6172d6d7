// Stand-in for Syncfusion.XlsIO.ExcelLineStyle, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Border line styles.</summary>
    public enum ExcelLineStyle
    {
        None,
        Thin
    }
}
