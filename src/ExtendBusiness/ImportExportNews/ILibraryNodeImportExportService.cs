/*
 * Declares asynchronous import, export and template-export operations, each scoped to an
 * application id and returning a JobResponse.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.FileManagementService.Models;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExportNews
{
    public interface ILibraryNodeImportExportService
    {
        Task<JobResponse> ImportAsync(Guid applicationId, string metaContentType, IFormFile file, RequestUser actor);
        Task<JobResponse> ExportAsync(Guid applicationId, FileSearchQueryModel queryModel, bool force);
        /// <summary>
        /// Needs only the application id, with no file or query input.
        /// </summary>
        Task<JobResponse> ExportTemplateAsync(Guid applicationId);
    }
}
