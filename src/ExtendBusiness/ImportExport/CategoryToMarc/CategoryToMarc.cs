namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryToMarc
{
}
