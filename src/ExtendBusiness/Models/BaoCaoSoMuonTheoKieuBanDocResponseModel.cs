namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// One reader of the loan register with the books borrowed; Gender 0 female, 1 male, 2 other.
    /// </summary>
    public class BaoCaoSoMuonTheoKieuBanDocResponseModel
    {
        public string SoThe { get; set; }
        public Guid? UserId { get; set; }
        public string UserName { get; set; }
        public int? Gender { get; set; }
        public DateTime? Birthdate { get; set; }
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public IEnumerable<SachTrongSoMuon> LineItems { get; set; }
    }
}
