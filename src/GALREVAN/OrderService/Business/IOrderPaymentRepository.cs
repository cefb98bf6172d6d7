/*
 * Declares a paged read of order form payments for one application, taking only a page number and
 * a page size.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Reads payments of order forms.
    /// </summary>
    public interface IOrderPaymentRepository
    {
        Task<Pagination<BaseOrderFormPaymentEntity>> GetAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel);
    }
}
