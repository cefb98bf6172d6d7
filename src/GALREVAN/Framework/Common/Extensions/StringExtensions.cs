/*
 * Turns text into a lower-case slug joined by hyphens, by splitting letters into base plus
 * combining marks and dropping the marks.
 */
using System.Globalization;
using System.Text;

namespace GALREVAN.Framework.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lower-case slug: marks removed, "đ" to "d", whitespace runs to "-", e.g. "Đã số hóa" gives
        /// "da-so-hoa".
        /// </summary>
        public static string ToUniqueName(this string value)
        {
            // 'đ' has no decomposed form, so FormD would keep it. Lower-casing first turns 'Đ'
            // into 'đ' so this replace catches both cases.
            var decomposed = value.Trim().ToLowerInvariant().Replace('đ', 'd').Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder();
            foreach (var c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }
            // A null separator splits on any whitespace, and RemoveEmptyEntries merges runs of
            // spaces into one break.
            var words = builder.ToString().Normalize(NormalizationForm.FormC)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("-", words);
        }
    }
}
