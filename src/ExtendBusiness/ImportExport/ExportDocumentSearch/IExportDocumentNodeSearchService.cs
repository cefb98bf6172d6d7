/*
 * Declares Excel and Word producers over a FileSearchQueryModel, plus a folder export over
 * ExportFolderQueryModel. All three take the application id and the requesting RequestUser, and
 * each returns a MemoryStream.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.ExportDocumentSearch;

public interface IExportDocumentNodeSearchService
{
    Task<MemoryStream> GetFileExcelDocumentFile(Guid applicationId, FileSearchQueryModel queryModel,
        RequestUser actor);

    Task<MemoryStream> GetFileWordDocumentFile(Guid applicationId,
        FileSearchQueryModel queryModel,
        RequestUser actor);
    
    Task<MemoryStream> GetFolderDocument(
        Guid applicationId,
        ExportFolderQueryModel queryModel,
        RequestUser actor);
}
