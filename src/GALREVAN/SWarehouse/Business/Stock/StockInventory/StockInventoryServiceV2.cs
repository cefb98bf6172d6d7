/*
 * Loads one stock voucher and its lines in two queries and copies them into a
 * StockInventoryResponseModelV2. The voucher lookup checks both the application and the id. The
 * lines are read by that voucher's id only once a voucher row is found.
 */
using GALREVAN.SLibrary.DB;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    /// <summary>
    /// One stock voucher from the StockInventories table with its StockInventoryLines.
    /// </summary>
    public class StockInventoryServiceV2 : IStockInventoryServiceV2
    {
        private readonly SLibraryDbContext _context;

        public StockInventoryServiceV2(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id)
        {
            var voucher = await _context.StockInventories.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            // An unknown id, or an id that belongs to another application, gives null, and no line
            // query runs.
            if (voucher == null)
            {
                return null;
            }
            var lines = await _context.StockInventoryLines.AsNoTracking()
                .Where(x => x.StockInventoryId == id)
                .OrderBy(x => x.ObjectCode)
                .ToListAsync();
            // Only header fields are copied; the voucher's VoucherType, LocationDestName and
            // StateObj are left out.
            return new StockInventoryResponseModelV2
            {
                Id = voucher.Id,
                Name = voucher.Name,
                AccoungtingObjectName = voucher.AccoungtingObjectName,
                LocationSrcName = voucher.LocationSrcName,
                Origin = voucher.Origin,
                VoucherDate = voucher.VoucherDate,
                StockInventoryLines = lines
            };
        }
    }
}
