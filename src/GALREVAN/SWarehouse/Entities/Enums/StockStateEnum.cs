namespace GALREVAN.SWarehouse.Entities.Enums
{
    /// <summary>
    /// State of a stock voucher.
    /// </summary>
    public enum StockStateEnum
    {
        Draft,
        Approved
    }
}
