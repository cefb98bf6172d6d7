namespace GALREVAN.SLibrary.Business.Order
{
    /// <summary>
    /// Loan state of an order line item (<c>BaseOrderLineItemEntity.Status</c>); the exports print
    /// the member name.
    /// </summary>
    public enum LibraryLineItemStatusEnum
    {
        New = 0,
        Borrowing = 1,
        Returned = 2,
        Overdue = 3,
        Lost = 4,
        Cancelled = 5
    }
}
