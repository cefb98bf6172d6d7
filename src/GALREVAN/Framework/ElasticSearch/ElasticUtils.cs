using Nest;

namespace GALREVAN.Framework.ElasticSearch
{
    public static class ElasticUtils
    {
        /// <summary>
        /// A NEST client on the setting's URL with its index as the default index.
        /// </summary>
        public static IElasticClient BuildClient(ElasticSearchSetting setting)
        {
            var connectionSettings = new ConnectionSettings(new Uri(setting.ElasticSearchUrl))
                .DefaultIndex(setting.IndexName);
            return new ElasticClient(connectionSettings);
        }
    }
}
