using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// Searches the document index (not built yet).
    /// </summary>
    public class SearchDocumentService : ISearchService
    {
        public Task<ExtraPaginationResponse<SearchDocumentResponseModel>> FilterAsync(SearchDocumentQueryModel queryModel)
        {
            throw new NotImplementedException();
        }
    }
}
