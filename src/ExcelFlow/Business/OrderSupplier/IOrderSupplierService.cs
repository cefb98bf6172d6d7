/*
 * Declares order-side export builders, each scoped by an application id and returning the file as
 * a MemoryStream; all but one take a query model, and the borrow slip takes one order's id.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier
{
    /// <summary>
    /// Supplier order, borrowing-rate, borrow slip and shopping plan exports.
    /// </summary>
    public interface IOrderSupplierService
    {
        Task<MemoryStream> GetFileExcelAdditionalStatistics(Guid applicationId, OrderLineItemQueryModel queryModel);

        Task<MemoryStream> GetFileExcelBorrowingRate(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel);

        Task<MemoryStream> GetFileExcelBorrowVote(Guid applicationId, Guid orderId);

        Task<MemoryStream> GetFileExcelShoppingPlan(Guid applicationId, OrderLineItemQueryModel queryModel);

        /// <summary>
        /// Word form of the shopping plan above.
        /// </summary>
        Task<MemoryStream> GetFileWordShoppingPlan(Guid applicationId, OrderLineItemQueryModel queryModel);
    }
}
