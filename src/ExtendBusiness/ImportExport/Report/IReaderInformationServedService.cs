using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    /// <summary>
    /// Báo cáo tình hình phục vụ
    /// </summary>
    public interface IReaderInformationServedService
    {
        /// <summary>
        /// Returns the reader service statistics workbook as a memory stream, scoped to one
        /// application and narrowed by the query model.
        /// </summary>
        Task<System.IO.MemoryStream> GetFileExcel(System.Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel);
    }
}
