/*
 * Holds one stored order with its addresses and forms behind IOrderGroup. GetOrCreateFirstForm
 * finds a form by name in OrderForms or adds a new one linked to this order, so later calls with
 * that name return the same form.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// An order, table OrderGroups; Type names its kind (e.g. "borrow").
    /// </summary>
    public class OrderGroupEntity : IOrderGroup
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public DateTime? CustomTermEndDate { get; set; }
        public OrderStatusEnum StatusEnumObj { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
        /// <summary>
        /// Both lists start empty, so they are never null on a new object.
        /// </summary>
        public List<OrderAddressEntity> Addresses { get; set; } = new List<OrderAddressEntity>();
        public List<OrderFormEntity> OrderForms { get; set; } = new List<OrderFormEntity>();

        IEnumerable<IOrderAddress> IOrderGroup.Addresses => Addresses;
        IEnumerable<IOrderForm> IOrderGroup.OrderForms => OrderForms;

        public IOrderForm GetOrCreateFirstForm(string name)
        {
            // Names must match exactly, by case-sensitive ordinal string equality; a null name
            // matches a form whose Name is null.
            var form = OrderForms.FirstOrDefault(x => x.Name == name);
            if (form == null)
            {
                // The new form copies the Id this order has at the moment of the call, so set Id
                // before the first call.
                form = new OrderFormEntity { Id = Guid.NewGuid(), OrderGroupId = Id, Name = name };
                OrderForms.Add(form);
            }
            return form;
        }
    }
}
