namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// Voucher type and page of a voucher search.
    /// </summary>
    public class StockInventoryQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public string VoucherType { get; set; }
    }
}
