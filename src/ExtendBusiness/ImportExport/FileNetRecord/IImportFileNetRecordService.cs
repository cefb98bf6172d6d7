/*
 * Declares an import that takes a FileNetRecordRequestModel and returns an int. It also declares
 * an export that takes a NodeImportFilePhichModel and returns a MemoryStream. Both take the
 * application id and the acting RequestUser.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Http;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord;

public interface IImportFileNetRecordService
{
    Task<int> ImportFileNetRecordFile(
        Guid applicationId,
        FileNetRecordRequestModel model,
        RequestUser actor);

    Task<MemoryStream> ExportFilePhichOfFileNetRecord(
        Guid applicationId,
        NodeImportFilePhichModel queryModel,
        RequestUser actor);
}
