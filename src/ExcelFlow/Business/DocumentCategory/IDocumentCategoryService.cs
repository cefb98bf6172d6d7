/*
 * Declares a parameterless template producer and a spreadsheet producer that takes a
 * SearchDocumentQueryModel; both return a MemoryStream.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IDocumentCategoryService
    {
        Task<MemoryStream> GetFileTemplate();
        Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel);
    }
}
