namespace GALREVAN.SWarehouse.Business.Models.StockInventoryLine
{
    /// <summary>
    /// Page of a voucher-line search.
    /// </summary>
    public class StockInventoryLineQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
