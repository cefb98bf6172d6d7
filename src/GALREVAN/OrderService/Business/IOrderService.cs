using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Reads orders.
    /// </summary>
    public interface IOrderService
    {
        Task<Pagination<IOrderGroup>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel);

        /// <summary>
        /// The order with this id, or null.
        /// </summary>
        Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId);
    }
}
