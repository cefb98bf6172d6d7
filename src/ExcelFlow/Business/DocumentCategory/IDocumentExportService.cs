/*
 * Declares seven spreadsheet producers. Each takes an application id and, except
 * GetFileExcelMostCirculated, one query model drawn from the stock-inventory or ExtendBusiness
 * model namespaces.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IDocumentExportService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, StockInventoryLineQueryModel queryModel);
        /// <summary>
        /// Uses the same query model as GetListThongKeSoGiaoNhanHoSoTaiLieu in
        /// ILibraryStatisticService.
        /// </summary>
        Task<MemoryStream> GetFileExcelDeliveredExport(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel);
        Task<MemoryStream> GetFileExcelReaderBorrow(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel);
        /// <summary>
        /// These two query models are written as partial namespace paths, which resolve relative to
        /// the enclosing GALREVAN.SLibrary namespace.
        /// </summary>
        Task<MemoryStream> GetFileExcelReaderTypedocs(Guid applicationId, ExtendBusiness.Models.DKCBDanhMucSo.DKCBDanhMucSoQueryModel queryModel);
        Task<MemoryStream> GetFileExcelReaderWarehouse(Guid applicationId, ExtendBusiness.Models.DKCBTheoKho.DKCBTheoKhoQueryModel queryModel);

        /// <summary>
        /// Takes no query model, so only the application id can vary its output.
        /// </summary>
        Task<MemoryStream> GetFileExcelMostCirculated(Guid applicationId);
        Task<MemoryStream> GetFileExcelNotCirculated(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel);
    }
}
