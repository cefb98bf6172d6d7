/*
 * Holds one row of the BaoCaoSoMuonTheoKieuBanDoc report: a single loan with the reader, the
 * reader's group and the borrowed item.
 */
namespace GALREVAN.SLibrary.Models.ExtendModels
{
    /// <summary>
    /// Row of BaoCaoSoMuonTheoKieuBanDoc: one loan with its reader.
    /// </summary>
    public class BaoCaoSoMuonTheoKieuBanDoc
    {
        public string SoThe { get; set; }
        public Guid? UserId { get; set; }
        public string UserName { get; set; }
        public int? Gender { get; set; }
        public DateTime? Birthdate { get; set; }
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string AuthorName { get; set; }
        /// <summary>
        /// BorrowDate and PaymentTerm are both nullable, so a row can lack either date.
        /// </summary>
        public DateTime? BorrowDate { get; set; }
        public DateTime? PaymentTerm { get; set; }
    }
}
