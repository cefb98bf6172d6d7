namespace GALREVAN.Dictionary.Services
{
}
