namespace GALREVAN.Framework.Entities.Metadata.Extensions
{
    public static class MetadataExtensions
    {
        /// <summary>
        /// FieldValues of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetMetadataValue(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues ?? string.Empty;
        }
    }
}
