namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the most borrowed and read books statistic; no archive type means all.
    /// </summary>
    public class ThongKeSachMuonVaDocNhieuNhatQueryModel
    {
        public Guid? ArchiveTypeId { get; set; }
    }
}
