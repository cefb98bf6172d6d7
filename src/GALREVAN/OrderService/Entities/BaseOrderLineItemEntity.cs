/*
 * Holds one line item of an order form as stored. It is the concrete type that OrderFormEntity
 * keeps in its LineItems list and hands out through IOrderForm as ILineItem.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A line item of an order form, table OrderLineItems.
    /// </summary>
    public class BaseOrderLineItemEntity : ILineItem
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid? OrderFormId { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string CustomerName { get; set; }
        public int Quantity { get; set; }
        public OrderStatusEnum OrderStatusObj { get; set; }
        /// <summary>
        /// Separate from OrderStatusObj; nothing in this class keeps the two values in step.
        /// </summary>
        public int Status { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}
