namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Page of a payment search.
    /// </summary>
    public class OrderPaymentQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
