/*
 * Declares two spreadsheet producers with identical signatures. Each takes an application id and
 * an OrderLineItemQueryModel and returns a MemoryStream.
 */
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    public interface IBringExpiredBookService
    {
        Task<MemoryStream> GetFileExcelBringBook(Guid applicationId, OrderLineItemQueryModel queryModel);

        Task<MemoryStream> GetFileExcelExpiredBook(Guid applicationId, OrderLineItemQueryModel queryModel);

    }
}
