namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the document count by archive type, counted in the search index.
    /// </summary>
    public class ThongKeTaiLieuQueryModel
    {
        public Guid? ArchiveTypeId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
