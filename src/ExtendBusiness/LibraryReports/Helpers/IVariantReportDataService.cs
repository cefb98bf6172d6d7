/*
 * Defines the asynchronous stream of variant and parent node pairs that both report services read,
 * narrowed by a filter that callers may pass as null and an optional archive type.
 */
using System;
using System.Collections.Generic;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SLibrary.Business.Node.Variant.Models;
using GALREVAN.SLibrary.Common.SearchServices.QueryModels;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers
{
    public interface IVariantReportDataService
    {
        IAsyncEnumerable<(VariantResponseModel variant, NodeEntity parent)> ReadAsync(
            Guid applicationId,
            QueryFilter filters,
            Guid? archiveTypeId = null);
    }
}
