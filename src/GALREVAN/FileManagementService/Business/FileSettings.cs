namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Where stored files live on disk and the URL they are served under.
    /// </summary>
    public class FileSettings
    {
        public string StoragePath { get; set; }
        public string StorageUrl { get; set; }
    }
}
