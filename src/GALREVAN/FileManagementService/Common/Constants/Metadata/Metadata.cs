namespace GALREVAN.FileManagementService.Common.Constants.Metadata
{
}
