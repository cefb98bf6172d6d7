/*
 * Reads one page of an application's stock voucher lines with no further filter, handing an
 * untracked, sorted query to DbPaging.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.DB;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventoryLine
{
    /// <summary>
    /// Voucher lines from the StockInventoryLines table.
    /// </summary>
    public class StockInventoryLineRepository : IStockInventoryLineRepository
    {
        private readonly SLibraryDbContext _context;

        public StockInventoryLineRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<GALREVAN.SWarehouse.Entities.StockInventoryLine>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel)
        {
            // Lines are ordered by voucher id and then by ObjectCode, so a voucher's lines stay
            // consecutive even when they run across page boundaries.
            var query = _context.StockInventoryLines.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId)
                .OrderBy(x => x.StockInventoryId).ThenBy(x => x.ObjectCode);
            // CurrentPage and PageSize go to DbPaging as given.
            return await DbPaging.PageAsync(query, queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
