/*
 * Declares the contract for cataloging output and spreadsheet import. Every producer returns a
 * Task<MemoryStream>, while ImportByFileExcel returns an int. Some producers take a rootPath and
 * fileName along with a FileSearchQueryModel; others take only the query model. The import and
 * validation methods take an uploaded IFormFile and the acting RequestUser.
 */
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Http;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;

public interface ICatalogingExportService
{
    Task<MemoryStream> GetFileExcel(Guid applicationId, Guid id, RequestUser actor);

    Task<int> ImportByFileExcel(
        Guid applicationId, 
        IFormFile file, 
        RequestUser actor);

    /// <summary>
    /// Takes the same three arguments as ImportByFileExcel but returns a stream instead of an int.
    /// </summary>
    Task<MemoryStream> ValidateFileExcel(
        Guid applicationId,
        IFormFile file, 
        RequestUser actor);

    Task<MemoryStream> GetFileExcelCataloging(
        Guid applicationId,
        string rootPath,
        string fileName,
        FileSearchQueryModel queryModel);

    Task<MemoryStream> GetFileWordCataloging(
        Guid applicationId,
        string rootPath,
        string fileName,
        FileSearchQueryModel queryModel);

    Task<MemoryStream> GetFileExcelIndividual(
        Guid applicationId,
        FileSearchQueryModel queryModel);

    Task<MemoryStream> GetFileWordIndividual(
        Guid applicationId,
        FileSearchQueryModel queryModel);

    Task<MemoryStream> GetExcerptFileWordCataloging(
        Guid applicationId,
        FileSearchQueryModel queryModel);
    
}
