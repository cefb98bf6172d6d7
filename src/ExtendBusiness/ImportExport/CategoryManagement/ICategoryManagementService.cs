/*
 * Declares an import from an uploaded IFormFile that returns an int, a parameterless template
 * producer and an export over BaseCategoryQueryModel. The import and export both take a type
 * string alongside the application id.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.BaseCategories.Models;


namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement;

public interface ICategoryManagementService
{
    Task<int> ImportByFileExcel(
     Guid applicationId,
     IFormFile formFile,
     RequestUser actor,
     string type);
    
    Task<MemoryStream> GetTemplateFile();
    Task<MemoryStream> GetFile(
    Guid applicationId,
    string type,
    BaseCategoryQueryModel queryModel);
    
}
