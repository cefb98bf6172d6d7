namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// Conditions on one metadata field, joined by LinkCombineOperators.
    /// </summary>
    public class MetadataFilterObject
    {
        public string LinkCombineOperators { get; set; }
        public string FieldName { get; set; }
        public List<CompareModel> Compare { get; set; } = new List<CompareModel>();
    }
}
