namespace GALREVAN.SLibrary.Models.Efile
{
}
