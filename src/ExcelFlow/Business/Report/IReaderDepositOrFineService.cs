/*
 * Declares one spreadsheet producer over ThongKeTienCocPhatQueryModel.
 */
using GALREVAN.SLibrary.ExtendBusiness.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public interface IReaderDepositOrFineService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel);
    }
}
