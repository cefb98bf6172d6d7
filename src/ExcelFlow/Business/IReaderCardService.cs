/*
 * Declares the reader-card operations as asynchronous calls, each taking an application id except
 * the template download. Two imports return an int and take the acting user. The file builders
 * return a MemoryStream. A photo import reads from a zip path. The partner queries return a list
 * or one page.
 */
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    /// <summary>
    /// Reader-card jobs: imports and validation of reader spreadsheets, Excel, Word and PDF exports
    /// of readers, renewals and suppliers, printable cards, and photos from zip archives.
    /// </summary>
    public interface IReaderCardService
    {
        Task<int> ImportRespartnerFromExcelAsync(Guid applicationId, Microsoft.AspNetCore.Http.IFormFile formFile, RequestUser actor);

        Task<int> ImportReaderCardFromExcelAsync(Guid applicationId, ReaderCardFileRequestModel model, RequestUser actor);

        Task<MemoryStream> GetFileExcel(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetFilePdf(Guid applicationId, ResPartnerQueryModel queryModel);

        /// <summary>
        /// Takes the uploaded spreadsheet and returns a file stream rather than an int.
        /// </summary>
        Task<MemoryStream> GetValidatedFile(Guid applicationId, Microsoft.AspNetCore.Http.IFormFile formFile);

        /// <summary>
        /// Takes no application id and no query.
        /// </summary>
        Task<MemoryStream> GetFileTemplate();

        /// <summary>
        /// Takes a file path rather than an uploaded file, and returns no result.
        /// </summary>
        Task ExtractImagesAndUpdateRespartner(Guid applicationId, string zipFilePath, RequestUser actor);

        Task<List<ResPartnerEntity>> GetPartnerEntities(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetReaderCards(Guid applicationId, string code, string option, string template);

        Task<MemoryStream> GetManyReaderCards(Guid applicationId, ReaderCardQueryModel queryModel, string option, string template);

        Task<MemoryStream> GetFilterRenewalExcel(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetFilterRenewalWord(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetSupplierExcelAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetSupplierWordAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<MemoryStream> GetInfoUserCard(Guid applicationId, string code);

        /// <summary>
        /// Returns entities in a Pagination, with nullable start and end codes passed alongside the
        /// query model.
        /// </summary>
        Task<Pagination<ResPartnerEntity>> GetManyReaderCardsByCodes(Guid applicationId, ResPartnerQueryModel queryModel, int? startCode, int? endCode);
    }
}
