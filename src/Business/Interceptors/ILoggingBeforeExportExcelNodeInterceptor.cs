using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.SLibrary.Business.Interceptors
{
    /// <summary>
    /// Runs before a node is exported to Excel.
    /// </summary>
    public interface ILoggingBeforeExportExcelNodeInterceptor
    {
        Task Intercept(Guid applicationId, NodeEntity node, RequestUser actor);
    }
}
