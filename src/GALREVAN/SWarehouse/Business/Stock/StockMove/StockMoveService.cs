/*
 * Reads one page of an application's stock moves. It filters StockMoves by application, sorts them
 * by date, projects each row to a StockMoveModel, and lets DbPaging cut the page.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.DB;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    /// <summary>
    /// Stock moves from the StockMoves table, by date.
    /// </summary>
    public class StockMoveService : IStockMoveService
    {
        private readonly SLibraryDbContext _context;

        public StockMoveService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel)
        {
            // Because the Select is part of the query, Entity Framework reads only the mapped
            // columns and builds no StockMoveEntity. Reference breaks ties between moves with the
            // same Date, so pages keep a fixed order.
            var query = _context.StockMoves.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId)
                .OrderBy(x => x.Date).ThenBy(x => x.Reference)
                .Select(x => new StockMoveModel
                {
                    ReferenceType = x.ReferenceType,
                    Reference = x.Reference,
                    Date = x.Date,
                    LocationDestName = x.LocationDestName,
                    ObjectCode = x.ObjectCode,
                    ObjectName = x.ObjectName,
                    ProductQty = x.ProductQty,
                    Unit = x.Unit
                });
            // The page number and size pass through unchanged.
            return await DbPaging.PageAsync(query, queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
