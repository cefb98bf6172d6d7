/*
 * Contract for management tasks: reading document data from an uploaded Excel file on behalf of an
 * actor, and listing ThongKeTiLeDatMuon results filtered by a query model.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    public interface IAdditionalManagementService
    {
        Task<List<DocumentDataReadFromExcelResponseModel>> ReadDocumentDataFromExcel(Guid applicationId, IFormFile file, Guid actorId);

        Task<IEnumerable<ThongKeTiLeDatMuonResponseModel>> GetListThongKeTiLeDatMuon(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel);
    }
}
