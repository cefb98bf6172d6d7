/*
 * Declares one spreadsheet producer that takes an application id, a root path, a file name and a
 * SearchDocumentQueryModel, and returns a MemoryStream.
 */
using GALREVAN.SearchService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging
{
    public interface ICatalogingReportService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, string rootPath, string fileName,
            SearchDocumentQueryModel queryModel);
    }
}
