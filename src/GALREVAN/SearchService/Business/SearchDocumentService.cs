/*
 * Answers a document search for one application and one document kind. It picks the Elasticsearch
 * setting by the application id, builds the filters, fetches the page, and repacks the hits with a
 * page count.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.SearchService.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// Searches the document index for the application's documents of one kind, a page at a time.
    /// </summary>
    public class SearchDocumentService : ISearchService
    {
        private readonly IElasticSearchSettingResolver _searchSettingResolver;

        public SearchDocumentService(IElasticSearchSettingResolver searchSettingResolver)
        {
            _searchSettingResolver = searchSettingResolver;
        }

        public async Task<ExtraPaginationResponse<SearchDocumentResponseModel>> FilterAsync(SearchDocumentQueryModel queryModel)
        {
            // Only the application and the object type are filtered; the setting is resolved from
            // the application id passed as text.
            var response = await SearchDocumentQuery.SearchAsync(
                _searchSettingResolver.GetSetting(queryModel.ApplicationId.ToString()),
                SearchDocumentQuery.Filters(queryModel.ApplicationId, queryModel.ObjectType),
                queryModel.CurrentPage, queryModel.PageSize);
            // Pagination receives the response's total hit count along with the page arguments,
            // and supplies the TotalPages value copied below.
            var page = new Pagination<SearchDocumentResponseModel>(response.Documents.ToList(), (int)response.Total, queryModel.CurrentPage, queryModel.PageSize);
            return new ExtraPaginationResponse<SearchDocumentResponseModel> { Content = page.Content, TotalPages = page.TotalPages };
        }
    }
}
