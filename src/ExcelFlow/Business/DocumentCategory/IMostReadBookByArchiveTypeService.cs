/*
 * Declares one spreadsheet producer over ThongKeSachMuonVaDocNhieuNhatQueryModel.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IMostReadBookByArchiveTypeService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel);
    }
}
