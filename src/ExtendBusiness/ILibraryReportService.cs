/*
 * Declares report queries that return Pagination results for three query models, alongside Excel
 * and Word stream producers. GetFileExcelNumberOfDocumentLoans takes an OrderLineItemQueryModel.
 * The two FileNetRecored exports both take a NodeQueryModel.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;

namespace GALREVAN.SLibrary.ExtendBusiness;

public interface ILibraryReportService
{
    /// <summary>
    /// Báo cáo sổ mượn theo kiểu bạn đọc
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="queryModel"></param>
    /// <returns></returns>
    Task<Pagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetListSoMuonTheoKieuBanDoc(
        Guid applicationId,
        BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel);

    /// <summary>
    /// Unlike the other two list methods, this one returns SoTheoDoiCaBietETL items rather than a
    /// ResponseModel type.
    /// </summary>
    Task<Pagination<SoTheoDoiCaBietETL>>
        GetListSoTheoDoiCaBiet(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel);

    /// <summary>
    /// Its query model is also taken by ITrackingLogService.GetFileExcelByMagazine.
    /// </summary>
    Task<Pagination<SoTheoDoiBaoTapChiResponseModel>> GetListThongKeSoTheoDoiBaoTapChi(Guid applicationId,
        SoTheoDoiBaoTapChiQueryModel queryModel);

    Task<MemoryStream> GetFileExcelNumberOfDocumentLoans(
        Guid applicationId,
        OrderLineItemQueryModel queryModel
    );

    /// <summary>
    /// The Excel and Word exports take identical arguments, so a caller can switch formats without
    /// changing the query.
    /// </summary>
    Task<MemoryStream> ExportFileExcelFileNetRecored(Guid applicationId, NodeQueryModel nodeQuery);

    Task<MemoryStream> ExportFileWordFileNetRecored(Guid applicationId, NodeQueryModel nodeQuery);
}
