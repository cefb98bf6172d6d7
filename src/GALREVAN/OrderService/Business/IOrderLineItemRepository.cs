/*
 * Declares a line-item search that returns the stored entity type, one page at a time, for a given
 * application.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Reads line items as stored.
    /// </summary>
    public interface IOrderLineItemRepository
    {
        Task<Pagination<BaseOrderLineItemEntity>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel);
    }
}
