namespace GALREVAN.SLibrary.ExcelFlow.Business.Enums
{
}
