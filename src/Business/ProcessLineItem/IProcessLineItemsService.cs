namespace GALREVAN.SLibrary.Business.ProcessLineItem
{
    /// <summary>
    /// Book processing of line items; registered, no member is used yet.
    /// </summary>
    public interface IProcessLineItemsService
    {
    }
}
