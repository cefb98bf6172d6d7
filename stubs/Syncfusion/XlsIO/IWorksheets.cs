// Stand-in for Syncfusion.XlsIO.IWorksheets (implemented by XlsWorkbook over ClosedXML's worksheets).
namespace Syncfusion.XlsIO
{
    public interface IWorksheets
    {
        /// <summary>The worksheet at a zero-based position.</summary>
        IWorksheet this[int index] { get; }
    }
}
