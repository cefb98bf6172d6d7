/*
 * Report service implementing ILibraryReportService, with only an empty constructor.
 */
using GALREVAN.SLibrary.ExtendBusiness;

namespace GALREVAN.SLibrary.Business
{
    public class LibraryReportService : ILibraryReportService
    {
        public LibraryReportService()
        {
        }
    }
}
