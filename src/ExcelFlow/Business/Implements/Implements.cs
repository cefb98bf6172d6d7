namespace GALREVAN.SLibrary.ExcelFlow.Business.Implements
{
}
