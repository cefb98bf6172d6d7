namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// Display-text lookups on a metadata list by field name.
    /// </summary>
    public static class MetaFieldTextExtensions
    {
        /// <summary>
        /// FieldValueTexts of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetFieldValueTexts(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValueTexts ?? string.Empty;
        }

        /// <summary>
        /// Same as GetFieldValueTexts: the text shown for the named field.
        /// </summary>
        public static string GetMetadataTextValue(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields.GetFieldValueTexts(fieldName);
        }
    }
}
