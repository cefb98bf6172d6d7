namespace GALREVAN.Identity.Entities.Enums
{
    /// <summary>
    /// Kind of user account.
    /// </summary>
    public enum UserTypeEnum
    {
        Reader,
        Staff
    }
}
