/*
 * Logs one information entry per Excel export of a node, with the application, the node's id and
 * code and the user; it awaits nothing and returns a completed task.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using Microsoft.Extensions.Logging;

namespace GALREVAN.SLibrary.Business.Interceptors
{
    /// <summary>
    /// Logs which node is exported by which user.
    /// </summary>
    public class LoggingBeforeExportExcelNodeInterceptor : ILoggingBeforeExportExcelNodeInterceptor
    {
        private readonly ILogger<LoggingBeforeExportExcelNodeInterceptor> _logger;

        public LoggingBeforeExportExcelNodeInterceptor(ILogger<LoggingBeforeExportExcelNodeInterceptor> logger)
        {
            _logger = logger;
        }

        public Task Intercept(Guid applicationId, NodeEntity node, RequestUser actor)
        {
            // A null node or actor logs empty values instead of throwing.
            _logger.LogInformation("Application {ApplicationId}: node {NodeId} ({NodeCode}) exported to Excel by user {UserId}",
                applicationId, node?.Id, node?.Code, actor?.UserId);
            return Task.CompletedTask;
        }
    }
}
