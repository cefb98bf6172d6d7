namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho
{
    /// <summary>
    /// Search index answer of the copy count by store: the buckets of baseOrganization_count.
    /// </summary>
    public class DKCBTheoKhoESResponseModel
    {
        public Aggregations aggregations { get; set; }

        /// <summary>
        /// The aggregations part of the answer.
        /// </summary>
        public class Aggregations
        {
            public TermsAggregate baseOrganization_count { get; set; }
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
