/*
 * Reads one page of an application's stock vouchers. It builds an untracked query on
 * StockInventories, narrows it by VoucherType when one is given, sorts it, and lets DbPaging cut
 * the page.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.DB;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// Stock vouchers from the StockInventories table, newest first.
    /// </summary>
    public class StockInventoryService : IStockInventoryService
    {
        private readonly SLibraryDbContext _context;

        public StockInventoryService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<GALREVAN.SWarehouse.Entities.StockInventory>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel queryModel)
        {
            var query = _context.StockInventories.AsNoTracking().Where(x => x.ApplicationId == applicationId);
            // A null or empty VoucherType returns vouchers of every type.
            if (!string.IsNullOrEmpty(queryModel.VoucherType))
            {
                query = query.Where(x => x.VoucherType == queryModel.VoucherType);
            }
            // Name breaks ties between vouchers with the same VoucherDate, so the order, and hence
            // each page, stays fixed between calls.
            return await DbPaging.PageAsync(query.OrderByDescending(x => x.VoucherDate).ThenBy(x => x.Name), queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
