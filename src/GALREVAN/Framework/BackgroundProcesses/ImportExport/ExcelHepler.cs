using System.Text;
using GALREVAN.Framework.Entities.Metadata;
using HtmlAgilityPack;
using Syncfusion.XlsIO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>
    /// Helpers shared by the export and import jobs.
    /// </summary>
    public static class ExcelHepler
    {
        /// <summary>
        /// The template file's bytes, unchanged (any file type), in a stream at position 0.
        /// </summary>
        public static async Task<MemoryStream> GetFileTemplate(string folderPath, string fileName)
        {
            var stream = new MemoryStream();
            await using (var file = File.OpenRead(Path.Combine(folderPath, fileName)))
            {
                await file.CopyToAsync(stream);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// FieldValues of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetFieldValue(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues ?? string.Empty;
        }

        /// <summary>
        /// FieldValueTexts of the named field; "" for a null list or an absent field.
        /// </summary>
        public static string GetFieldValueTexts(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValueTexts ?? string.Empty;
        }

        /// <summary>
        /// The value under key as text; "" when the dictionary, the key or the value is missing.
        /// </summary>
        public static string TryGetValue(this IDictionary<string, object> values, string key)
        {
            if (values != null && values.TryGetValue(key, out var value) && value != null)
            {
                return value.ToString() ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// The value under key as a Guid; Guid.Empty when missing or not a Guid.
        /// </summary>
        public static Guid TryConvertToGuid(this IDictionary<string, object> values, string key)
        {
            return Guid.TryParse(TryGetValue(values, key), out var result) ? result : Guid.Empty;
        }

        /// <summary>
        /// The date in the given format; "" for null.
        /// </summary>
        public static string FormatDate(this DateTime? date, string format)
        {
            return date.HasValue ? date.Value.ToString(format) : string.Empty;
        }

        /// <summary>
        /// The cell's comment, added first when the cell has none.
        /// </summary>
        public static ICommentShape AddCommentIfNotNull(this IRange range)
        {
            return range.Comment ?? range.AddComment();
        }

        /// <summary>
        /// Non-empty values joined with " | ", e.g. ["a", "", "b"] gives "a | b".
        /// </summary>
        public static string AppendString(this List<string> values)
        {
            return string.Join(" | ", values.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// The text of an HTML fragment, entities decoded; each paragraph, div and br starts a new
        /// line.
        /// </summary>
        public static string ConvertHtmlToPlainText(this string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            var output = new StringBuilder();
            foreach (var node in document.DocumentNode.Descendants())
            {
                if (node.NodeType == HtmlNodeType.Text)
                {
                    output.Append(HtmlEntity.DeEntitize(node.InnerText));
                }
                else if (node.Name is "p" or "div" or "br" && output.Length > 0 && output[^1] != '\n')
                {
                    output.Append('\n');
                }
            }
            return output.ToString().Trim();
        }
    }
}
