/*
 * Declares one spreadsheet producer that takes an OrderPaymentQueryModel.
 */
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public interface IReaderViolationService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, OrderPaymentQueryModel model);
    }
}
