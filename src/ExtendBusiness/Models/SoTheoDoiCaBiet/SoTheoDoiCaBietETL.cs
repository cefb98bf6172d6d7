namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet
{
    /// <summary>
    /// A copy of the individual register: registration number, book data and price.
    /// </summary>
    public class SoTheoDoiCaBietETL
    {
        public Guid Id { get; set; }
        public DateTime NgayTao { get; set; }
        public string SoDKCB { get; set; }
        public string TenSach { get; set; }
        public string TenTacGia { get; set; }
        public string NhaXuatBan { get; set; }
        public string NoiXuatBan { get; set; }
        public string NamXuatBan { get; set; }
        public string DonGia { get; set; }
    }
}
