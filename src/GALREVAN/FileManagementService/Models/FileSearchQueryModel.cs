namespace GALREVAN.FileManagementService.Models
{
    /// <summary>
    /// Page of a search in the file index.
    /// </summary>
    public class FileSearchQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
