namespace GALREVAN.FileManagementService.Entities.Enums
{
    /// <summary>
    /// Whether a node is a folder (records, collections, ... are folders too) or a file.
    /// </summary>
    public enum NodeTypeEnum
    {
        Folder,
        File
    }
}
