/*
 * Declares three spreadsheet producers, each taking an application id and one ExtendBusiness query
 * model. These are the same three query models that drive the paged list methods of
 * ILibraryReportService.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;

namespace GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog
{
    public interface ITrackingLogService
    {
        Task<MemoryStream> GetFileExcelByReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel);
        Task<MemoryStream> GetFileExcelByIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel);
        Task<MemoryStream> GetFileExcelByMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel);
    }
}
