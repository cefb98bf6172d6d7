namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkTinhHinhPhucVu: a document type and the number of readers served.
    /// </summary>
    public class ThongKeTinhHinhPhucVuResponseModel
    {
        public string LoaiTaiLieu { get; set; }
        public int SoLuongDocGia { get; set; }
    }
}
