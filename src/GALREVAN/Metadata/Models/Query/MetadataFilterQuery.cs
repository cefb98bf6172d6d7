namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// A group of metadata filters joined by CombineOperators ("AND"/"OR"); LinkCombineOperators
    /// joins the group to the other groups.
    /// </summary>
    public class MetadataFilterQuery
    {
        public string CombineOperators { get; set; }
        public string LinkCombineOperators { get; set; }
        public List<MetadataFilterObject> Filters { get; set; } = new List<MetadataFilterObject>();
    }
}
