/*
 * Searches the file index for one page of documents.
 */
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business.SearchServices
{
    /// <summary>
    /// Searches the file index.
    /// </summary>
    public interface IFileSearchService
    {
        /// <summary>
        /// Returns one page of matching documents with the total hit count, using CurrentPage and
        /// PageSize from the query.
        /// </summary>
        Task<Pagination<SearchDocumentResponseModel>> FilterAsync(FileSearchQueryModel queryModel, RequestUser actor);
    }
}
