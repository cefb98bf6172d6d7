using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    /// <summary>
    /// Báo cáo số lượng độc giả cấp thẻ
    /// </summary>
    public interface IReaderQuantityUserService
    {
        /// <summary>
        /// Produces the issued reader cards workbook for one application, using the query model to
        /// select which cards are counted.
        /// </summary>
        Task<System.IO.MemoryStream> GetFileExcel(System.Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel);
    }
}
