namespace GALREVAN.IndexedFileService.Business.Personalization
{
}
