/*
 * Declares the paged read of one application's stock voucher lines across all its vouchers; the
 * query model carries only the page number and size.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventoryLine
{
    /// <summary>
    /// Reads lines of stock vouchers.
    /// </summary>
    public interface IStockInventoryLineRepository
    {
        Task<Pagination<GALREVAN.SWarehouse.Entities.StockInventoryLine>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel);
    }
}
