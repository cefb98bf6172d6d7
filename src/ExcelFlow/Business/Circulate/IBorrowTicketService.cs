/*
 * Declares three spreadsheet producers driven by BaseOrderQueryModel. Only GetFileExcel also takes
 * a type string.
 */
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    public interface IBorrowTicketService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, BaseOrderQueryModel queryModel, string type);
        Task<MemoryStream> GetFileExcelHistoryBorrow(Guid applicationId, BaseOrderQueryModel queryModel);
        Task<MemoryStream> GetFileExcelBorrowTicket(Guid applicationId, BaseOrderQueryModel queryModel);
    }
}
