namespace GALREVAN.SLibraryFileIntegration.Bussiness.SearchService
{
}
