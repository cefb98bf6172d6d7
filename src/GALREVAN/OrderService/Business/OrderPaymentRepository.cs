/*
 * Pages the payments of one application, newest first, by handing the ordered database query to
 * DbPaging.PageAsync.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Payments from the OrderPayments table, newest first.
    /// </summary>
    public class OrderPaymentRepository : IOrderPaymentRepository
    {
        private readonly SLibraryDbContext _context;

        public OrderPaymentRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<Pagination<BaseOrderFormPaymentEntity>> GetAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
        {
            // InvoiceNumber breaks ties between payments with the same creation time, so rows keep
            // a fixed order from one page to the next.
            var query = _context.OrderPayments.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId)
                .OrderByDescending(x => x.CreatedOnDate).ThenBy(x => x.InvoiceNumber);
            // Unlike the order and line-item services, this passes on the query itself rather than
            // a loaded list.
            return await DbPaging.PageAsync(query, queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
