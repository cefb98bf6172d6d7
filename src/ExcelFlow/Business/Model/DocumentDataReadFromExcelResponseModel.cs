/*
 * Holds one document row read from an Excel import: its archive type, plus quantity, price and
 * discount as whole numbers.
 */
namespace GALREVAN.SLibrary.ExcelFlow.Business.Model;

public class DocumentDataReadFromExcelResponseModel
{
    public Guid Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string AuthorNames { get; set; }

    public Guid ArchiveTypeId { get; set; }

    public string ArchiveTypeName { get; set; }

    public int Quantity { get; set; }

    public int PlacedPrice { get; set; }

    public int Discount { get; set; }
}
