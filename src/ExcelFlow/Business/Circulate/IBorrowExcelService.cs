/*
 * Declares Excel, Word and statistic stream producers. Each takes an application id, a root path,
 * a file name and an OrderLineItemQueryModel.
 */
using GALREVAN.OrderService.Business;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    public interface IBorrowExcelService
    {
        Task<MemoryStream> GetFileExcel(Guid applicationId, string rootPath, string fileName,
            OrderLineItemQueryModel queryModel);

        Task<MemoryStream> GetFileWord(Guid applicationId, string rootPath, string fileName,
            OrderLineItemQueryModel queryModel);

        /// <summary>
        /// Callers that use named arguments must write queyModel, the parameter name declared here.
        /// </summary>
        Task<MemoryStream> GetFileExcelStatistic(Guid applicationId, string rootPath, string fileName,
          OrderLineItemQueryModel queyModel);
    }
}
