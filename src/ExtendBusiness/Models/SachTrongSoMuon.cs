namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// A book in a reader's loan register entry, with its loan date and due date.
    /// </summary>
    public class SachTrongSoMuon
    {
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string AuthorName { get; set; }
        public DateTime? BorrowDate { get; set; }
        public DateTime? PaymentTerm { get; set; }
    }
}
