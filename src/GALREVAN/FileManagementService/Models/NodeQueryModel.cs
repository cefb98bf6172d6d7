using System;
using System.Collections.Generic;

namespace GALREVAN.FileManagementService.Models
{
    /// <summary>
    /// Filter and page of a node search; files are left out unless IncludeFile is set.
    /// </summary>
    public class NodeQueryModel
    {
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public List<string> Codes { get; set; }
        public Guid? ParentId { get; set; }
        public bool IncludeFile { get; set; }
        public DateTime? CreatedOnDateFrom { get; set; }
        public DateTime? CreatedOnDateTo { get; set; }
    }
}
