namespace GALREVAN.SLibrary.Models
{
    /// <summary>
    /// Settings for generating registration numbers (DKCB): prefix, running number, step, padding
    /// and suffix.
    /// </summary>
    public interface ILibraryDKCBCodeGenerator
    {
        string Prefix { get; set; }
        string Suffix { get; set; }
        int NumberNext { get; set; }
        int NumberIncrement { get; set; }
        int Padding { get; set; }
        int RecordNumber { get; set; }
    }
}
