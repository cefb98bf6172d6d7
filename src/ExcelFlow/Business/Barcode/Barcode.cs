namespace GALREVAN.SLibrary.ExcelFlow.Business.Barcode
{
}
