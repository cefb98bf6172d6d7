namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkTaiLieuKhongLuuThong: a document never borrowed.
    /// </summary>
    public class ThongKeTaiLieuKhongLuuThongResponseModel
    {
        public string MaTaiLieu { get; set; }
        public string LoaiTaiLieu { get; set; }
        public string TenTaiLieu { get; set; }
    }
}
