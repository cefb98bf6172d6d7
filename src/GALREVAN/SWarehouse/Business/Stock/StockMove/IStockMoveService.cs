/*
 * Declares the paged read of an application's stock moves, returned as StockMoveModel rather than
 * as entities.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    /// <summary>
    /// Reads stock moves.
    /// </summary>
    public interface IStockMoveService
    {
        Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel);
    }
}
