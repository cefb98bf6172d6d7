/*
 * Holds one named form of an order with its line items, exposed to callers as IOrderForm.
 */
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A form of an order, table OrderForms.
    /// </summary>
    public class OrderFormEntity : IOrderForm
    {
        public Guid Id { get; set; }
        public Guid OrderGroupId { get; set; }
        public string Name { get; set; }
        public List<BaseOrderLineItemEntity> LineItems { get; set; } = new List<BaseOrderLineItemEntity>();

        /// <summary>
        /// Returns the same list as a read-only sequence of ILineItem.
        /// </summary>
        IEnumerable<ILineItem> IOrderForm.LineItems => LineItems;
    }
}
