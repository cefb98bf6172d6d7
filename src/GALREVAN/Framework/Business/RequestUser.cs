namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The user a request acts for; also passed to background jobs.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
