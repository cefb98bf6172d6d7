using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// One item (a copy of a document) on an order form.
    /// </summary>
    public interface ILineItem
    {
        string ItemId { get; set; }
        string ItemName { get; set; }
        string CustomerName { get; set; }
        int Quantity { get; set; }
        OrderStatusEnum OrderStatusObj { get; set; }
        List<MetaField> MetadataContentObjs { get; set; }
    }
}
