namespace GALREVAN.SLibrary.Models.Const
{
}
