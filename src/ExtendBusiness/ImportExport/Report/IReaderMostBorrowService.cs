using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    /// <summary>
    /// Báo cáo 100 đầu sách mượn nhiều
    /// </summary>
    public interface IReaderMostBorrowService
    {
        /// <summary>
        /// Takes no filter model, so the report depends only on the application id.
        /// </summary>
        Task<System.IO.MemoryStream> GetFileExcel(Guid applicationId);
    }
}
