namespace GALREVAN.SLibrary.Models.ExtendModels
{
    /// <summary>
    /// A copy and its number of loans.
    /// </summary>
    public class ThongKeLuotMuonTaiLieuResponseModel
    {
        public string Dkcb { get; set; }
        public string Title { get; set; }
        public string Classify { get; set; }
        public int BorrowNumber { get; set; }
    }
}
