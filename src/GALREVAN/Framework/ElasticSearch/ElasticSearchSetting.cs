namespace GALREVAN.Framework.ElasticSearch
{
    /// <summary>
    /// Where an application's search index lives: ElasticSearchUrl ends with "/" and may carry
    /// user:password@; the index URL is ElasticSearchUrl + IndexName.
    /// </summary>
    public class ElasticSearchSetting
    {
        public string ElasticSearchUrl { get; set; }
        public string IndexName { get; set; }
    }
}
