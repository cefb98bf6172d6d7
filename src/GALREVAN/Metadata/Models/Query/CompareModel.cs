namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// One condition: FieldOperator ("EQ", "INCLUDE") applied to FieldValues read as DataType
    /// ("TEXT", "LIST").
    /// </summary>
    public class CompareModel
    {
        public string FieldValues { get; set; }
        public string FieldOperator { get; set; }
        public string DataType { get; set; }
    }
}
