/*
 * Extends the stock inventory query with a voucher date range whose two bounds are both nullable.
 */
using GALREVAN.SWarehouse.Business.Models.StockInventory;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Model
{
    public class StockQueryModel : StockInventoryQueryModel
    {
        public DateTime? VoucherDateFrom { get; set; }

        public DateTime? VoucherDateTo { get; set; }
    }
}
