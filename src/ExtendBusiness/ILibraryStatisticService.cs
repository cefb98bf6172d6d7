/*
 * Declares sixteen statistic queries, each taking an application id. All but three also take a
 * matching query model. The first fourteen return IEnumerable of response models, while the last
 * two return the Pagination wrapper. Several query models here are the same ones the ExcelFlow
 * spreadsheet producers take.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.Models.ExtendModels;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExtendBusiness;

public interface ILibraryStatisticService
{
    /// <summary>
    /// Takes the same query model as IMostReadBookByArchiveTypeService.GetFileExcel.
    /// </summary>
    Task<IEnumerable<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(
        Guid applicationId,
        ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel
    );

    Task<IEnumerable<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> GetListThongKeSoGiaoNhanHoSoTaiLieu(
        Guid applicationId,
        ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel
    );

    /// <summary>
    /// Takes the same query model as IDocumentExportService.GetFileExcelReaderBorrow.
    /// </summary>
    Task<IEnumerable<ThongKeTongSoDKCBDangChoMuonResponseModel>> GetListThongKeTongSoDKCBDangChoMuon(
        Guid applicationId,
        ThongKeTongSoDKCBDangChoMuonQueryModel queryModel
    );
    /// <summary>
    /// Takes no query model, so only the application id can narrow its results.
    /// GetListThongKeBanDocKhongLuuThong and GetListThongKeGhiMuon have the same shape.
    /// </summary>
    Task<IEnumerable<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(
        Guid applicationId
    );
    
    Task<IEnumerable<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(
        Guid applicationId,
        ThongKeSoLuongDocGiaCapTheQueryModel queryModel);
    
    /// <summary>
    /// Takes the same query model as IReaderDepositOrFineService.GetFileExcel.
    /// </summary>
    Task<IEnumerable<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(
        Guid applicationId,
        ThongKeTienCocPhatQueryModel queryModel);
    
    Task<IEnumerable<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(
        Guid applicationId,
        ThongKeTheoLoaiTheQueryModel queryModel);
    
    Task<IEnumerable<ThongKeBanDocKhongLuuThongResponseModel>> GetListThongKeBanDocKhongLuuThong(
        Guid applicationId);
    
    Task<IEnumerable<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(
        Guid applicationId);

    Task<IEnumerable<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(
        Guid applicationId,
        ThongKeTinhHinhPhucVuQueryModel queryModel);

    Task<IEnumerable<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(
        Guid applicationId,
        ThongKeSuDungTaiLieuQueryModel queryModel);

    /// <summary>
    /// Takes the same query model as IDocumentQuantityService.GetFileExcel.
    /// </summary>
    Task<IEnumerable<ThongKeTaiLieuResponseModel>> GetListThongKeTaiLieu(
        Guid applicationId,
        ThongKeTaiLieuQueryModel queryModel);

    /// <summary>
    /// Its DKCBTheoKho types come from the imported Models.DKCBTheoKho namespace;
    /// IDocumentExportService.GetFileExcelReaderWarehouse takes the same query model.
    /// </summary>
    Task<IEnumerable<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(
        Guid applicationId,
        DKCBTheoKhoQueryModel queryModel);

    /// <summary>
    /// Its DKCBDanhMucSo types come from the imported Models.DKCBDanhMucSo namespace;
    /// IDocumentExportService.GetFileExcelReaderTypedocs takes the same query model.
    /// </summary>
    Task<IEnumerable<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(
        Guid applicationId,
        DKCBDanhMucSoQueryModel queryModel);

    /// <summary>
    /// Returns the Pagination wrapper, the same one ILibraryReportService uses, rather than
    /// IEnumerable. IDocumentExportService.GetFileExcelNotCirculated takes the same query model.
    /// </summary>
    Task<Pagination<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(
        Guid applicationId,
        ThongKeTaiLieuKhongLuuThongQueryModel queryModel);
    
    /// <summary>
    /// The only method here that takes an OrderService model, OrderLineItemQueryModel, rather than
    /// an ExtendBusiness one.
    /// </summary>
    Task<Pagination<ThongKeLuotMuonTaiLieuResponseModel>> GetListThongKeLuotMuonTaiLieu(
        Guid applicationId,
        OrderLineItemQueryModel queryModel);
}
