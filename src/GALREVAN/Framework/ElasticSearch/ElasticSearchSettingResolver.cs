using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.ElasticSearch
{
    /// <summary>
    /// Reads the one setting every application shares from the "ElasticSearchSettings" section.
    /// </summary>
    public class ElasticSearchSettingResolver : IElasticSearchSettingResolver
    {
        private readonly IConfiguration _configuration;

        public ElasticSearchSettingResolver(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public ElasticSearchSetting GetSetting(string applicationId)
        {
            return _configuration.GetSection("ElasticSearchSettings").Get<ElasticSearchSetting>();
        }
    }
}
