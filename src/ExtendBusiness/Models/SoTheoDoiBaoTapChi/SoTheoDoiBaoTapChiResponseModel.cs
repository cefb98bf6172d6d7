namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi
{
    /// <summary>
    /// A periodical of the register: code, title, author and document type.
    /// </summary>
    public class SoTheoDoiBaoTapChiResponseModel
    {
        public string MaSach { get; set; }
        public string TenSach { get; set; }
        public string TenTacGia { get; set; }
        public string KieuTaiLieu { get; set; }
    }
}
