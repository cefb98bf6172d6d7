using System.Collections.Generic;

namespace GALREVAN.SearchService.Entities
{
    /// <summary>
    /// A document of the search index: its id, kind (objectType), title, metadata (field name to
    /// value) and additional properties (Code, Name, CreatedOnDate, ...).
    /// </summary>
    public class SearchDocumentResponseModel
    {
        public string Id { get; set; }
        public string ObjectType { get; set; }
        public string Title { get; set; }
        public Dictionary<string, object> Metadata { get; set; }
        public Dictionary<string, object> AdditionProperties { get; set; }
    }
}
