/*
 * Holds one stored stock voucher header. StockInventoryService pages these, and
 * StockInventoryServiceV2 reads one of them together with its StockInventoryLine rows.
 */
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// A stock voucher (VoucherType "stock-import" or "stock-export"), table StockInventories.
    /// </summary>
    public class StockInventory
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        /// <summary>
        /// Compared by exact string equality when StockInventoryService filters by voucher type.
        /// </summary>
        public string VoucherType { get; set; }
        public string Name { get; set; }
        public DateTime? VoucherDate { get; set; }
        public string LocationSrcName { get; set; }
        public string LocationDestName { get; set; }
        public string AccoungtingObjectName { get; set; }
        public string Origin { get; set; }
        public StockStateEnum StateObj { get; set; }
    }
}
