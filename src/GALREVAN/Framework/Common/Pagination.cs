namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// One page of results with the total page count.
    /// </summary>
    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; } = new List<T>();
        public int TotalPages { get; set; }

        public Pagination()
        {
        }

        /// <summary>
        /// TotalPages is totalItems divided by pageSize, rounded up.
        /// </summary>
        public Pagination(IEnumerable<T> content, int totalItems, int currentPage, int pageSize)
        {
            Content = content;
            TotalPages = pageSize > 0 ? (totalItems + pageSize - 1) / pageSize : 0;
        }
    }
}
