namespace GALREVAN.FileManagementService.Entities
{
    /// <summary>
    /// Where the content of a file node can be fetched.
    /// </summary>
    public class NodeFileMetadata
    {
        public string AbsoluteUri { get; set; }
    }
}
