namespace GALREVAN.SLibrary.ExcelFlow.Business.Constants;

/// <summary>
/// Stored values of category states, as read and written by the category import and export.
/// </summary>
public static class EnumConverter
{
    /// <summary>
    /// The byte stored in <c>BaseCategoryEntity.Status</c>; Uncheck marks a status text that matched
    /// no label and is never stored.
    /// </summary>
    public enum BaseCategoryConverter
    {
        InActive = 0,
        Active = 1,
        Uncheck = 2
    }
}
