/*
 * Carries one stock voucher's header fields with its lines, as StockInventoryServiceV2.FindAsync
 * builds it from StockInventory and StockInventoryLine rows.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// A stock voucher with its lines.
    /// </summary>
    public class StockInventoryResponseModelV2
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string AccoungtingObjectName { get; set; }
        public string LocationSrcName { get; set; }
        public string Origin { get; set; }
        public DateTime? VoucherDate { get; set; }
        /// <summary>
        /// Lines of this voucher in ObjectCode order, as FindAsync loads them.
        /// </summary>
        public List<GALREVAN.SWarehouse.Entities.StockInventoryLine> StockInventoryLines { get; set; }
    }
}
