namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Barcode
{
    /// <summary>
    /// Library barcode printing; registered, no member is used yet.
    /// </summary>
    public class LibraryBarcode : ILibraryBarcode
    {
    }
}
