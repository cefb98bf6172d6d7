namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Barcode
{
    /// <summary>
    /// The library's barcode service for the QR service contract; registered, no member is used yet.
    /// </summary>
    public class ExtendBarcodeService : GALREVAN.QRService.ExtendBusiness.IBarcodeService
    {
    }
}
