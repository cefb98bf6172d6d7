namespace GALREVAN.SLibrary.ExcelFlow.Models
{
}
