namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Status of an order or of one of its line items (stored as its number).
    /// </summary>
    public enum OrderStatusEnum
    {
        Undefined,
        New,
        Initialized,
        WaitingBpmApprove,
        NotReturned,
        Returning,
        WaitConfirm,
        OverDueReturn,
        Completed,
        Cancelled,
        OverdueTime,
        Returned,
        IssueRoute,
        Refused,
        Cancel,
        AC04
    }
}
