// Stand-in for Syncfusion.XlsIO.IWorkbooks (implemented by XlsApplication: opens an .xlsx with ClosedXML).
namespace Syncfusion.XlsIO
{
    public interface IWorkbooks
    {
        /// <summary>Reads an .xlsx workbook from the stream.</summary>
        IWorkbook Open(Stream stream);
    }
}
