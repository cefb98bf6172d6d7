/*
 * Describes one inventory line. The attributes fix each JSON key to a camel-case name, so renaming
 * a C# property does not change the serialized form.
 */
using System.Text.Json.Serialization;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Model
{
    public class InventoryDetailModel
    {
        [JsonPropertyName("objectName")]
        public string ObjectName { get; set; }

        [JsonPropertyName("locationDestName")]
        public string LocationDestName { get; set; }

        [JsonPropertyName("packageName")]
        public string PackageName { get; set; }

        [JsonPropertyName("unit")]
        public string Unit { get; set; }

        [JsonPropertyName("productQty")]
        public int ProductQty { get; set; }
    }
}
