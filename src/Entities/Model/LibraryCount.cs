namespace GALREVAN.SLibrary.Entities.Model
{
    /// <summary>
    /// One counted group of a statistic: its key, display label and count.
    /// </summary>
    public class LibraryCount
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
