namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkBanDocKhongLuuThong: a reader who has borrowed nothing.
    /// </summary>
    public class ThongKeBanDocKhongLuuThongResponseModel
    {
        public string SoThe { get; set; }
        public string TenDocGia { get; set; }
    }
}
