namespace GALREVAN.Framework.ElasticSearch
{
    public interface IElasticSearchSettingResolver
    {
        /// <summary>
        /// The search setting of the application, or null when none is configured.
        /// </summary>
        ElasticSearchSetting GetSetting(string applicationId);
    }
}
