using System;

namespace GALREVAN.FileManagementService.Models
{
    /// <summary>
    /// Filter and page of a search in the file index; filters left empty are not applied.
    /// </summary>
    public class FileSearchQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public Guid? ApplicationId { get; set; }
        public string ObjectType { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// Words that the title, code or author must all contain.
        /// </summary>
        public string TextSearch { get; set; }
    }
}
