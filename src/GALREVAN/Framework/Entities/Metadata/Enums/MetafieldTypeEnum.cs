namespace GALREVAN.Framework.Entities.Metadata.Enums
{
    /// <summary>
    /// Kind of input a metadata field uses.
    /// </summary>
    public enum MetafieldTypeEnum
    {
        SingleSelectBox,
        Checkbox
    }
}
