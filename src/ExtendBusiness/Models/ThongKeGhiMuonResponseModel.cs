namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkGhiMuon: a reader and the number of loans recorded.
    /// </summary>
    public class ThongKeGhiMuonResponseModel
    {
        public string TenDocGia { get; set; }
        public int SoLanGhiMuon { get; set; }
    }
}
