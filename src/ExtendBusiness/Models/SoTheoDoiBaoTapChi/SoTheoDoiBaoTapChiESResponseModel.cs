/*
 * Mirrors the search index JSON for the periodicals register and keeps only the hit fields that
 * are read. These are the code, name and document type name from additionProperties, and the
 * personal author name from metadata. Lower-case property names match the JSON keys.
 */
namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi
{
    /// <summary>
    /// Search index answer of the periodicals register: the hits with their source fields and sort values.
    /// </summary>
    public class SoTheoDoiBaoTapChiESResponseModel
    {
        public HitsModel hits { get; set; }

        public class HitsModel
        {
            public List<Hit> hits { get; set; }
        }

        public class Hit
        {
            public Source _source { get; set; }
            /// <summary>
            /// Untyped objects, because a hit's sort values can be numbers or strings depending on
            /// the field being sorted on.
            /// </summary>
            public List<object> sort { get; set; }
        }

        public class Source
        {
            public AdditionProperties additionProperties { get; set; }
            public MetadataModel metadata { get; set; }
        }

        public class AdditionProperties
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string tenloaitailieu { get; set; }
        }

        public class MetadataModel
        {
            public string tentacgiacanhan { get; set; }
        }
    }
}
