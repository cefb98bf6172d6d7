namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkTiLeDatMuon: a catalogued title and its borrowing rate in percent.
    /// </summary>
    public class ThongKeTiLeDatMuonResponseModel
    {
        public string MaBienMuc { get; set; }
        public string NhanDe { get; set; }
        public string TacGia { get; set; }
        public string KieuTaiLieu { get; set; }
        public decimal TiLeDatMuon { get; set; }
    }
}
