/*
 * Declares a parameterless template producer and a spreadsheet producer that takes an
 * OrderLineItemQueryModel.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IMostBorrowedService
    {
        Task<MemoryStream> GetFileTemplate();
        Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel);
    }
}
