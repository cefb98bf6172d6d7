/*
 * Declares one spreadsheet producer that takes an application id and a ThongKeTaiLieuQueryModel.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IDocumentQuantityService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTaiLieuQueryModel queryModel);
    }
}
