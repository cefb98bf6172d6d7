namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// An archive type and its number of records.
    /// </summary>
    public class ThongKeTaiLieuResponseModel
    {
        public string LoaiHinhTaiLieu { get; set; }
        public long SoLuongTaiLieu { get; set; }
    }
}
