/*
 * Declares Excel and Word producers with identical parameters, an application id and a
 * NodeQueryModel. Each returns a MemoryStream.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;

public interface ILibraryContract
{
    Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel nodoQueryModel);
    
    Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel nodoQueryModel);
}
