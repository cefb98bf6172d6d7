/*
 * Declares an asynchronous per-application report export returning an in-memory stream.
 */
using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public interface IReaderNotCirculateService
    {
        Task<System.IO.MemoryStream> GetFileExcel(Guid applicationId);
    }
}
