/*
 * Declares a parameterless template producer and a spreadsheet producer that takes an
 * OrderLineItemQueryModel; both return a MemoryStream.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IBorrowStatusService
    {
        Task<MemoryStream> GetFileTemplate();
        Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
    }
}
