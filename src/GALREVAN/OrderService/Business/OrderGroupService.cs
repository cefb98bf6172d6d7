/*
 * Serves the orders of one application. GetAllAsync hands the search to OrderQueries and pages the
 * loaded list through DbPaging. FindAsync fetches one order with the same related addresses, forms
 * and line items.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Orders from the OrderGroups table, with their addresses, forms and line items.
    /// </summary>
    public class OrderGroupService : IOrderService
    {
        private readonly SLibraryDbContext _context;

        public OrderGroupService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<IOrderGroup>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            var orders = await OrderQueries.ListOrdersAsync(_context, applicationId, queryModel);
            // The whole filtered list is loaded first and then paged, with each order exposed as
            // IOrderGroup.
            return DbPaging.Page(orders, queryModel.CurrentPage, queryModel.PageSize, x => (IOrderGroup)x);
        }

        public async Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId)
        {
            // AsSplitQuery loads the addresses, and the forms with their line items, in separate
            // SQL queries instead of one wide join.
            return await _context.OrderGroups.AsNoTracking()
                .Include(x => x.Addresses)
                .Include(x => x.OrderForms).ThenInclude(x => x.LineItems)
                .AsSplitQuery()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == orderId.Value);
        }
    }
}
