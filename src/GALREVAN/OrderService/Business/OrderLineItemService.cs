/*
 * Returns one page of line items typed as ILineItem. It is built from the same
 * OrderQueries.ListLineItemsAsync search that OrderLineItemRepository uses.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.DB;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Line items from the OrderLineItems table, as ILineItem.
    /// </summary>
    public class OrderLineItemService : IOrderLineItemService
    {
        private readonly SLibraryDbContext _context;

        public OrderLineItemService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<ILineItem>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            var lineItems = await OrderQueries.ListLineItemsAsync(_context, applicationId, queryModel);
            // Filtering, text search and sorting all finish before paging, so the page is cut from
            // the complete sorted list.
            return DbPaging.Page(lineItems, queryModel.CurrentPage, queryModel.PageSize, x => (ILineItem)x);
        }
    }
}
