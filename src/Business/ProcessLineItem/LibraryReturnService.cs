namespace GALREVAN.SLibrary.Business.ProcessLineItem
{
    /// <summary>
    /// Returns of borrowed items; registered as itself, no member is used yet.
    /// </summary>
    public class LibraryReturnService
    {
    }
}
