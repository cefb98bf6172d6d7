namespace GALREVAN.SLibrary.Business.StatusChangeSchedule
{
    /// <summary>
    /// Scheduled status changes of line items; registered, no member is used yet.
    /// </summary>
    public class StatusChangeLineItemsService : IStatusChangeLineItemsService
    {
    }
}
