/*
 * Builds and runs the Elasticsearch document search for the search services. Filters turns the
 * given arguments into must clauses. SearchAsync wraps them in one bool query, fetches one page
 * sorted by creation date and then by code, and throws when the response is not valid.
 */
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.SearchService.Entities;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// The document search that the search services share: the filters they carry as must clauses,
    /// one page of hits, oldest first (then by code).
    /// </summary>
    public static class SearchDocumentQuery
    {
        /// <summary>
        /// A hit must satisfy every clause; term and terms queries on .keyword fields compare exact
        /// values.
        /// </summary>
        public static List<QueryContainer> Filters(Guid? applicationId, string objectType, Guid? parentId = null,
            string textSearch = null, IEnumerable<string> ids = null)
        {
            var must = new List<QueryContainer>();
            // A null or empty application id adds no clause.
            if (applicationId.HasValue && applicationId != Guid.Empty)
            {
                must.Add(new TermQuery { Field = "additionProperties.ApplicationId.keyword", Value = applicationId.ToString() });
            }
            if (!string.IsNullOrEmpty(objectType))
            {
                must.Add(new TermQuery { Field = "objectType.keyword", Value = objectType });
            }
            if (parentId.HasValue)
            {
                must.Add(new TermQuery { Field = "additionProperties.ParentId.keyword", Value = parentId.ToString() });
            }
            // Operator.And makes every term of the text required, not just one of them.
            if (!string.IsNullOrWhiteSpace(textSearch))
            {
                must.Add(new MultiMatchQuery
                {
                    Fields = new[] { "title", "additionProperties.Code", "additionProperties.TacGia" },
                    Query = textSearch,
                    Operator = Operator.And
                });
            }
            // TermsQuery matches documents whose id is any one of the given ids.
            if (ids != null && ids.Any())
            {
                must.Add(new TermsQuery { Field = "id.keyword", Terms = ids });
            }
            return must;
        }

        /// <summary>
        /// Page currentPage (from 1) of pageSize hits matching every clause.
        /// </summary>
        public static async Task<ISearchResponse<SearchDocumentResponseModel>> SearchAsync(ElasticSearchSetting setting,
            List<QueryContainer> must, int currentPage, int pageSize)
        {
            // From skips whole pages: page 3 with a page size of 20 gives From 40, and page 1, 0
            // or lower gives From 0. Code breaks ties between equal creation dates, so pages stay
            // in a fixed order.
            var response = await ElasticUtils.BuildClient(setting).SearchAsync<SearchDocumentResponseModel>(new SearchRequest<SearchDocumentResponseModel>
            {
                Query = new BoolQuery { Must = must },
                From = Math.Max(currentPage - 1, 0) * pageSize,
                Size = pageSize,
                Sort = new List<ISort>
                {
                    new FieldSort { Field = "additionProperties.CreatedOnDate", Order = SortOrder.Ascending },
                    new FieldSort { Field = "additionProperties.Code.keyword", Order = SortOrder.Ascending }
                }
            });
            // An invalid response throws instead of returning an empty page.
            if (!response.IsValid)
            {
                throw new InvalidOperationException("Search failed: " + response.DebugInformation);
            }
            return response;
        }
    }
}
