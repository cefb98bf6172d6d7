/*
 * Sends Elasticsearch search bodies over plain HTTP to an application's configured search URL,
 * using Basic credentials taken from the user-info part of that URL. GetESQueryResult serializes a
 * NEST SearchRequest with a client built from the same settings and passes the JSON to
 * GetAllNodesES, which returns the raw response body unparsed.
 */
using Elasticsearch.Net;
using Nest;
using GALREVAN.Framework.ElasticSearch;
using System.Threading.Tasks;
using System.Net.Http;
using GALREVAN.SLibrary.ExtendBusiness.NodeExtend;
using System;
using GALREVAN.SearchService.Business;
namespace GALREVAN.SLibrary.ExtendBusiness.NodeExtend
{
    public class NodeExtendService : INodeExtendService
    {
        private readonly IElasticSearchSettingResolver _searchSettingResolver;
        // One handler for every call, so connections are pooled and reused rather than left open
        // by each call's own client.
        private static readonly HttpMessageHandler _httpHandler = new SocketsHttpHandler();

        public NodeExtendService(IElasticSearchSettingResolver searchSettingResolver)
        {
            _searchSettingResolver = searchSettingResolver;
        }

        public async Task<string> GetAllNodesES(Guid applicationId, string body)
        {
            var url = BuildUrl(applicationId);
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            // disposeHandler is false, so disposing this client leaves the shared static handler
            // usable by later calls.
            using var client = new HttpClient(_httpHandler, disposeHandler: false);

            var uri = new Uri(_searchSettingResolver.GetSetting(applicationId.ToString()).ElasticSearchUrl);
            var userInfo = System.Text.Encoding.ASCII.GetBytes(uri.UserInfo);

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(userInfo));
            // The status code is not checked, so an error body is returned the same way as a
            // successful one.
            using var response = await client.PostAsync(url, content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetESQueryResult(Guid applicationId, SearchRequest searchRequest)
        {
            var setting = _searchSettingResolver.GetSetting(applicationId.ToString());
            if (setting == null)
            {
                // This path fails early on a missing setting; BuildUrl and GetAllNodesES read the
                // setting without a null check.
                throw new ArgumentException("ES setting not found");
            }

            var serializedRequest = ElasticUtils.BuildClient(setting).RequestResponseSerializer.SerializeToString(searchRequest,
                SerializationFormatting.None);

            return await GetAllNodesES(applicationId, serializedRequest);
        }   

        protected virtual string BuildUrl(Guid applicationId)
        {
            var setting = _searchSettingResolver.GetSetting(applicationId.ToString());
            var url =  setting.ElasticSearchUrl + setting.IndexName + "/_search";
            return url;
        }
    }
}
