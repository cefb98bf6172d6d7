namespace GALREVAN.SLibrary.Business.Services.WE.Efile
{
}
