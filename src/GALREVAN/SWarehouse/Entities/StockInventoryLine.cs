/*
 * Holds one stored line of a stock voucher, read in pages by StockInventoryLineRepository and per
 * voucher by StockInventoryServiceV2.
 */
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// A line of a stock voucher, table StockInventoryLines.
    /// </summary>
    public class StockInventoryLine
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        /// <summary>
        /// Id of the StockInventory this line belongs to; FindAsync selects lines by this value.
        /// </summary>
        public Guid StockInventoryId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public string PackageName { get; set; }
        public string Unit { get; set; }
        public decimal ProductQuantity { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}
