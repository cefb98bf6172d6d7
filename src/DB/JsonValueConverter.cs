using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

namespace GALREVAN.SLibrary.DB
{
    /// <summary>
    /// Stores a value of plain objects (a list of metadata fields, of counts, ...) as JSON text.
    /// </summary>
    public class JsonValueConverter<T> : ValueConverter<T, string>
    {
        public JsonValueConverter()
            : base(v => ToJson(v), s => FromJson(s))
        {
        }

        public static string ToJson(T value)
        {
            return value == null ? null : JsonConvert.SerializeObject(value);
        }

        public static T FromJson(string json)
        {
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
