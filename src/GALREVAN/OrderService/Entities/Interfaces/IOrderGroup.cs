using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// An order (a loan, a purchase, ...) with its addresses and forms.
    /// </summary>
    public interface IOrderGroup
    {
        string OrderNumber { get; set; }
        string CustomerId { get; set; }
        string CustomerName { get; set; }
        DateTime? CustomTermEndDate { get; set; }
        OrderStatusEnum StatusEnumObj { get; set; }
        Guid? CreatedByUserId { get; set; }
        Guid? LastModifiedByUserId { get; set; }
        DateTime? CreatedOnDate { get; set; }
        DateTime? LastModifiedOnDate { get; set; }
        List<MetaField> MetadataContentObjs { get; set; }
        IEnumerable<IOrderAddress> Addresses { get; }
        IEnumerable<IOrderForm> OrderForms { get; }

        /// <summary>
        /// Returns the first form with this name, adding an empty one when there is none.
        /// </summary>
        IOrderForm GetOrCreateFirstForm(string name);
    }
}
