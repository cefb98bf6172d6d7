namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho
{
    /// <summary>
    /// A store and its number of copies.
    /// </summary>
    public class DKCBTheoKhoResponseModel
    {
        public string KhoTaiLieu { get; set; }
        public long SoLuongTaiLieu { get; set; }
    }
}
