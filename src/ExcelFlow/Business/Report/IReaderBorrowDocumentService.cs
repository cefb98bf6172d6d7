/*
 * Declares one spreadsheet producer that takes an application id and a BaseOrderQueryModel.
 */
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public interface IReaderBorrowDocumentService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, BaseOrderQueryModel model);
    }
}
