namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// One selected entry of a selection field.
    /// </summary>
    public class MetaKeyValue
    {
        public string Key { get; set; }
        public string Code { get; set; }
        public string Value { get; set; }
        public int Order { get; set; }
    }
}
