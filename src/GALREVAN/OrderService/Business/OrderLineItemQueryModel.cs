using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Filter, sort ("+itemId" / "-itemId") and page of a line-item search.
    /// </summary>
    public class OrderLineItemQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string Sort { get; set; }
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
        /// <summary>
        /// Texts of which one must occur in the item id, item name or customer name.
        /// </summary>
        public List<string> ListTextSearch { get; set; }
        public OrderStatusEnum? OrderStatusObj { get; set; }
        public List<OrderStatusEnum> ListOrderStatusObj { get; set; }
        public List<string> ListItemId { get; set; }
        public Guid? OrigLineItemId { get; set; }
    }
}
