using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// A named form of an order (e.g. "borrow") holding its line items.
    /// </summary>
    public interface IOrderForm
    {
        string Name { get; set; }
        IEnumerable<ILineItem> LineItems { get; }
    }
}
