/*
 * Declares the paged read of one application's stock vouchers, filtered by the query model's
 * VoucherType when it is set.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// Reads stock vouchers.
    /// </summary>
    public interface IStockInventoryService
    {
        Task<Pagination<GALREVAN.SWarehouse.Entities.StockInventory>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel queryModel);
    }
}
