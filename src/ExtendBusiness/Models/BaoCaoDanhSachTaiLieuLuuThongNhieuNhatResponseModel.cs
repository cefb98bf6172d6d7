namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BaoCaoDanhSachTaiLieuLuuThongNhieuNhat: a most circulated document and its loan count.
    /// </summary>
    public class BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel
    {
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string ArchiveTypeName { get; set; }
        public string AuthorName { get; set; }
        public int Quantity { get; set; }
    }
}
