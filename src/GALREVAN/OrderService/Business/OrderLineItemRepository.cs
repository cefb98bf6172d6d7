/*
 * Returns one page of line items as stored entities. The search is the same
 * OrderQueries.ListLineItemsAsync that OrderLineItemService uses; only the projection differs.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.DB;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Line items from the OrderLineItems table.
    /// </summary>
    public class OrderLineItemRepository : IOrderLineItemRepository
    {
        private readonly SLibraryDbContext _context;

        public OrderLineItemRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<BaseOrderLineItemEntity>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            var lineItems = await OrderQueries.ListLineItemsAsync(_context, applicationId, queryModel);
            // The identity projection keeps the BaseOrderLineItemEntity type for callers.
            return DbPaging.Page(lineItems, queryModel.CurrentPage, queryModel.PageSize, x => x);
        }
    }
}
