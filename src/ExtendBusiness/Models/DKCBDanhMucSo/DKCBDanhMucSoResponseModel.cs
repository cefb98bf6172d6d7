namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo
{
    /// <summary>
    /// An archive type and its number of copies.
    /// </summary>
    public class DKCBDanhMucSoResponseModel
    {
        public string LoaiTaiLieu { get; set; }
        public long SoLuongTaiLieu { get; set; }
    }
}
