using GALREVAN.SWarehouse.Business.Models.StockInventory;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// Reads one stock voucher with its lines.
    /// </summary>
    public interface IStockInventoryServiceV2
    {
        /// <summary>
        /// The voucher with this id and its lines, or null.
        /// </summary>
        Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id);
    }
}
