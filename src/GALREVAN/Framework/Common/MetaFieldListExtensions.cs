using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// Lookups on a node's metadata list by field name.
    /// </summary>
    public static class MetaFieldListExtensions
    {
        /// <summary>
        /// First field with the name, or null.
        /// </summary>
        public static MetaField GetMetaField(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields?.FirstOrDefault(x => x.FieldName == fieldName);
        }

        /// <summary>
        /// FieldValues of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetMetaFieldValue(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields.GetMetaField(fieldName)?.FieldValues ?? string.Empty;
        }

        /// <summary>
        /// FieldValueTexts of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetMetaFieldValueTexts(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields.GetMetaField(fieldName)?.FieldValueTexts ?? string.Empty;
        }

        /// <summary>
        /// Sets FieldValues of the named field, adding the field when absent.
        /// </summary>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string value)
        {
            var field = metaFields.GetMetaField(fieldName);
            if (field == null)
            {
                field = new MetaField { Id = Guid.NewGuid(), FieldName = fieldName };
                metaFields.Add(field);
            }
            field.FieldValues = value;
        }
    }
}
