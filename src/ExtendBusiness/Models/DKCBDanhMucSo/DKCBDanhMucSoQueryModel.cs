namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo
{
    /// <summary>
    /// Filter of the copy count by archive type, counted in the search index.
    /// </summary>
    public class DKCBDanhMucSoQueryModel
    {
        public Guid? ArchiveTypeId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
