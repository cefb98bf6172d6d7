namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkSuDungTaiLieu: a reader, a document type, a loan date and the number of documents.
    /// </summary>
    public class ThongKeSuDungTaiLieuResponseModel
    {
        public string DocGia { get; set; }
        public string LoaiTaiLieu { get; set; }
        public DateTime NgayMuon { get; set; }
        public int SoLuongTaiLieu { get; set; }
    }
}
