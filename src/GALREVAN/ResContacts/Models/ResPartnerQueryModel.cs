using System.Collections.Generic;

namespace GALREVAN.ResContacts.Models
{
    /// <summary>
    /// Filter (kind, codes) and page of a partner search.
    /// </summary>
    public class ResPartnerQueryModel
    {
        public string Type { get; set; }
        public List<string> Codes { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
