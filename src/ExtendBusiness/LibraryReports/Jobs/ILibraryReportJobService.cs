using Hangfire.Server;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucNhapKho;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucSoDangKyCaBiet;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Jobs;

/// <summary>
/// Status is the job's "Status" parameter, or the Hangfire state name when that parameter is
/// missing or the job failed; Error is set only after a failed run.
/// </summary>
public record LibraryReportJobStatus(string Status, string? Error = null);

public record LibraryReportJobFile(Stream Content, string FileName);

public interface ILibraryReportJobService
{
    string Enqueue(Guid applicationId, Guid userId, DanhMucSoDangKyCaBietQueryModel query, string fileName);

    string Enqueue(Guid applicationId, Guid userId, DanhMucNhapKhoQueryModel query, string fileName);

    /// <summary>
    /// The context is passed as null at enqueue time; Hangfire supplies it when the job runs, and
    /// the job id is read from it.
    /// </summary>
    Task RunAsync(PerformContext? context, Guid applicationId, DanhMucSoDangKyCaBietQueryModel query, string fileName);

    Task RunWarehouseIntakeAsync(PerformContext? context, Guid applicationId, DanhMucNhapKhoQueryModel query, string fileName);

    /// <summary>
    /// Each of these throws KeyNotFoundException for an unknown job and UnauthorizedAccessException
    /// when the actor is neither the owner nor a super user.
    /// </summary>
    LibraryReportJobStatus GetStatus(string jobId, RequestUser actor);

    LibraryReportJobFile GetFile(string jobId, RequestUser actor);

    void DeleteFile(string jobId, RequestUser actor);
}
