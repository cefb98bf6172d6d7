namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkLoaiThe: a reader-card type and the number of its cards.
    /// </summary>
    public class ThongKeTheoLoaiTheResponseModel
    {
        public string LoaiThe { get; set; }
        public int SoLuongThe { get; set; }
    }
}
