namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of ThongKeTongSoDKCBDangChoMuon: a title and its number of copies on loan.
    /// </summary>
    public class ThongKeTongSoDKCBDangChoMuonResponseModel
    {
        public string ItemName { get; set; }
        public int Quantity { get; set; }
    }
}
