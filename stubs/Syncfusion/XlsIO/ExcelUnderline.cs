// Stand-in for Syncfusion.XlsIO.ExcelUnderline, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Font underline.</summary>
    public enum ExcelUnderline
    {
        Single
    }
}
