namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter and paging of the loan register by reader type.
    /// </summary>
    public class BaoCaoSoMuonTheoKieuBanDocQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public DateTime? BorrowDateFrom { get; set; }
        public DateTime? BorrowDateTo { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? UserId { get; set; }
    }
}
