namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Storage of metadata definitions.
    /// </summary>
    public interface IMetadataRepository
    {
    }
}
