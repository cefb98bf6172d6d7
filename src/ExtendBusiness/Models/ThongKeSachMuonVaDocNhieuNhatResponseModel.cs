namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of ThongKeSachMuonVaDocNhieuNhat: a book, its archive type and how often it was borrowed.
    /// </summary>
    public class ThongKeSachMuonVaDocNhieuNhatResponseModel
    {
        public string ItemName { get; set; }
        public string ArchiveTypeName { get; set; }
        public int NumberOfBorrowings { get; set; }
    }
}
