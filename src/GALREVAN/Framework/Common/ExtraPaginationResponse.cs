namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// A page of search results with the total page count.
    /// </summary>
    public class ExtraPaginationResponse<T>
    {
        public IEnumerable<T> Content { get; set; } = new List<T>();
        public int TotalPages { get; set; }
    }
}
