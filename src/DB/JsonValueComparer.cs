using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace GALREVAN.SLibrary.DB
{
    /// <summary>
    /// Compares JSON-stored values by their JSON text, so changes made inside a loaded list are saved.
    /// </summary>
    public class JsonValueComparer<T> : ValueComparer<T>
    {
        public JsonValueComparer()
            : base(
                (a, b) => JsonValueConverter<T>.ToJson(a) == JsonValueConverter<T>.ToJson(b),
                v => v == null ? 0 : JsonValueConverter<T>.ToJson(v).GetHashCode(),
                v => JsonValueConverter<T>.FromJson(JsonValueConverter<T>.ToJson(v)))
        {
        }
    }
}
