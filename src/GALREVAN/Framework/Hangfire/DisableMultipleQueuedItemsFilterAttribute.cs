using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Storage;

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Cancels the creation of a job when a job with the same method and arguments is already waiting
    /// in a queue.
    /// </summary>
    public class DisableMultipleQueuedItemsFilterAttribute : JobFilterAttribute, IClientFilter
    {
        public void OnCreating(CreatingContext filterContext)
        {
            var job = InvocationData.SerializeJob(filterContext.Job);
            var monitoringApi = filterContext.Storage.GetMonitoringApi();
            filterContext.Canceled = monitoringApi.Queues()
                .SelectMany(queue => monitoringApi.EnqueuedJobs(queue.Name, 0, (int)queue.Length))
                .Where(x => x.Value?.Job != null)
                .Select(x => InvocationData.SerializeJob(x.Value.Job))
                .Any(x => x.Type == job.Type && x.Method == job.Method && x.Arguments == job.Arguments);
        }

        public void OnCreated(CreatedContext filterContext)
        {
        }
    }
}
