/*
 * Runs a paged search of the file index and wraps the hits in a Pagination. The index settings are
 * resolved from the application id. SearchDocumentQuery turns the query's application, object
 * type, parent and text filters into search filters.
 */
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business.SearchServices
{
    /// <summary>
    /// Searches the file index with the filters the query carries, a page at a time.
    /// </summary>
    public class FileSearchService : IFileSearchService
    {
        private readonly IElasticSearchSettingResolver _searchSettingResolver;

        public FileSearchService(IElasticSearchSettingResolver searchSettingResolver)
        {
            _searchSettingResolver = searchSettingResolver;
        }

        public async Task<Pagination<SearchDocumentResponseModel>> FilterAsync(FileSearchQueryModel queryModel, RequestUser actor)
        {
            // With no application id, the resolver receives null.
            var response = await SearchDocumentQuery.SearchAsync(
                _searchSettingResolver.GetSetting(queryModel.ApplicationId?.ToString()),
                SearchDocumentQuery.Filters(queryModel.ApplicationId, queryModel.ObjectType, queryModel.ParentId, queryModel.TextSearch),
                queryModel.CurrentPage, queryModel.PageSize);
            // The reported total is cast to int for Pagination, and the page number and size are
            // echoed from the query.
            return new Pagination<SearchDocumentResponseModel>(response.Documents.ToList(), (int)response.Total, queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
