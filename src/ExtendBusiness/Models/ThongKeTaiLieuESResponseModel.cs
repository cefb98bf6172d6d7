namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Search index answer of the document count: the buckets of archiveTypeName_count (archive type id, count).
    /// </summary>
    public class ThongKeTaiLieuESResponseModel
    {
        public Aggregations aggregations { get; set; }

        /// <summary>
        /// The aggregations part of the answer.
        /// </summary>
        public class Aggregations
        {
            public TermsAggregate archiveTypeName_count { get; set; }
        }

        public class TermsAggregate
        {
            public List<Bucket> buckets { get; set; }
        }

        public class Bucket
        {
            public string key { get; set; }
            public long doc_count { get; set; }
        }
    }
}
