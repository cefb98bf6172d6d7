using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    /// <summary>
    /// Báo cáo sử dụng tài liệu
    /// </summary>
    public interface IReaderDocumentUsageService
    {
        /// <summary>
        /// Builds the document usage statistics workbook for one application, filtered by the query
        /// model, and returns it as an in-memory stream.
        /// </summary>
        Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel);
    }
}
