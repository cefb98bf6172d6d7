namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Cards issued on one day: the day and the number of readers.
    /// </summary>
    public class ThongKeSoLuongDocGiaCapTheResponseModel
    {
        public DateTime KyGiaoNhan { get; set; }
        public int SoDocGia { get; set; }
    }
}
