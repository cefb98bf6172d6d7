/*
 * Declares the paged search of the document index, which returns the hits together with a total
 * page count.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// Searches the document index.
    /// </summary>
    public interface ISearchService
    {
        Task<ExtraPaginationResponse<SearchDocumentResponseModel>> FilterAsync(SearchDocumentQueryModel queryModel);
    }
}
