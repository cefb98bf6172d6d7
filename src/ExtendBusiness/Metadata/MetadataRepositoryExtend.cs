namespace GALREVAN.SLibrary.ExtendBusiness.Metadata
{
    /// <summary>
    /// The library's metadata repository for the file management contract; registered, no member is used yet.
    /// </summary>
    public class MetadataRepositoryExtend : GALREVAN.FileManagementService.Business.IMetadataRepository
    {
    }
}
