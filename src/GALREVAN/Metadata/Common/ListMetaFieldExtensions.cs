using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Metadata.Common
{
    public static class ListMetaFieldExtensions
    {
        /// <summary>
        /// Replaces the named field, or adds it when absent, with the value, its text, the field type,
        /// the selected entries and the display order.
        /// </summary>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string value, string text,
            MetafieldTypeEnum fieldType, List<MetaKeyValue> selectionValues, int order)
        {
            var field = metaFields.FirstOrDefault(x => x.FieldName == fieldName);
            if (field == null)
            {
                field = new MetaField { Id = Guid.NewGuid(), FieldName = fieldName };
                metaFields.Add(field);
            }
            field.FieldValues = value;
            field.FieldValueTexts = text;
            field.FieldType = fieldType;
            field.FieldSelectionValues = selectionValues;
            field.Order = order;
        }

        /// <summary>
        /// Same, for a field without selection entries.
        /// </summary>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string value, string text,
            MetafieldTypeEnum fieldType, int order)
        {
            metaFields.SetMetaFieldValue(fieldName, value, text, fieldType, new List<MetaKeyValue>(), order);
        }
    }
}
