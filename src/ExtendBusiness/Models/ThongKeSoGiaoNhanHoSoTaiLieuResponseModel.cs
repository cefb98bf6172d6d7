namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of ThongKeSoGiaoNhanHoSoTaiLieu: a loan date and the number of documents handed over.
    /// </summary>
    public class ThongKeSoGiaoNhanHoSoTaiLieuResponseModel
    {
        public DateTime? BorrowDate { get; set; }
        public int Quantity { get; set; }
    }
}
