using System;

namespace GALREVAN.SearchService.Business
{
    /// <summary>
    /// Kind of document and page of a search in the index.
    /// </summary>
    public class SearchDocumentQueryModel
    {
        public Guid ApplicationId { get; set; }
        public string ObjectType { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
