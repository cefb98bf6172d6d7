namespace GALREVAN.BaseCategories.Models
{
    /// <summary>
    /// Text search (in code, name and display name) and page of a category search.
    /// </summary>
    public class BaseCategoryQueryModel
    {
        public string FullTextSearch { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
