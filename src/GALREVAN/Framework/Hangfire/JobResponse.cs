namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Answer to a job request: either finished with a download link, or queued in Hangfire.
    /// </summary>
    public class JobResponse
    {
        public string JobName { get; set; }
        public string Id { get; set; }
        public string DownloadUrl { get; set; }
        public string HangfireJobId { get; set; }

        public static JobResponse CreateFinishResponse(string jobName, string id, string downloadUrl)
        {
            return new JobResponse { JobName = jobName, Id = id, DownloadUrl = downloadUrl };
        }

        public static JobResponse CreateQueuedResponse(string jobName, string hangfireJobId)
        {
            return new JobResponse { JobName = jobName, HangfireJobId = hangfireJobId };
        }
    }
}
