namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc
{
    /// <summary>
    /// Builds MARC records; registered, no member is used yet.
    /// </summary>
    public class LibraryMarcFactory : ILibraryMarcFactory
    {
    }
}
