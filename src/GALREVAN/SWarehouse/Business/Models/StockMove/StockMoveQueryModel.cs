namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    /// <summary>
    /// Page of a stock-move search.
    /// </summary>
    public class StockMoveQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
