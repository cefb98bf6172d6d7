namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkTienCocPhat: a loan date, the reader, the deposit and the fine.
    /// </summary>
    public class ThongKeTienCocPhatResponseModel
    {
        public DateTime NgayMuon { get; set; }
        public string TenDocGia { get; set; }
        public decimal TienCoc { get; set; }
        public decimal TienPhat { get; set; }
    }
}
