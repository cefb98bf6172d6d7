using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// One metadata field of a record: the stored value, its display text and, for selections, the
    /// chosen entries.
    /// </summary>
    public class MetaField
    {
        public Guid Id { get; set; }
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
        public string FieldValueTexts { get; set; }
        public string PrefixValue { get; set; }
        public string SuffixValue { get; set; }
        public MetafieldTypeEnum? FieldType { get; set; }
        public int Order { get; set; }
        public List<MetaKeyValue> FieldSelectionValues { get; set; }
    }
}
