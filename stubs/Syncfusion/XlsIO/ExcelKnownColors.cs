// Stand-in for Syncfusion.XlsIO.ExcelKnownColors, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Font colours.</summary>
    public enum ExcelKnownColors
    {
        Blue,
        White
    }
}
