// Stand-in for Syncfusion.XlsIO.ExcelPaperSize, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Printed paper sizes.</summary>
    public enum ExcelPaperSize
    {
        A4TransversePaper,
        PaperB5
    }
}
