using GALREVAN.Framework.Entities.Metadata;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// An address of an order's customer.
    /// </summary>
    public interface IOrderAddress
    {
        string Line1 { get; set; }
        string DaytimePhoneNumber { get; set; }
        List<MetaField> MetadataContentObjs { get; set; }
    }
}
