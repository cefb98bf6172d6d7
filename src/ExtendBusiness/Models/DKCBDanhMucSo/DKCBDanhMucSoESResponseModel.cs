namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo
{
    /// <summary>
    /// Search index answer of the copy count by archive type: the buckets of archiveType_count.
    /// </summary>
    public class DKCBDanhMucSoESResponseModel
    {
        public Aggregations aggregations { get; set; }

        /// <summary>
        /// The aggregations part of the answer.
        /// </summary>
        public class Aggregations
        {
            public TermsAggregate archiveType_count { get; set; }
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
