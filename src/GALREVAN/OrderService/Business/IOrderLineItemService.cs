/*
 * Declares a line-item search that returns items as the ILineItem interface, one page at a time,
 * per application.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Reads line items.
    /// </summary>
    public interface IOrderLineItemService
    {
        Task<Pagination<ILineItem>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel);
    }
}
