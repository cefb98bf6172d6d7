namespace GALREVAN.BaseContact.Business.ResPartners
{
    /// <summary>
    /// Whether a partner (a supplier, ...) is active.
    /// </summary>
    public enum CheckInStatusEnum
    {
        Invalid,
        Valid
    }
}
