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

/// <summary>
/// Queues report exports as background jobs and gives access to their status and produced file.
/// </summary>
public interface ILibraryReportJobService
{
    /// <summary>
    /// Returns the job id that the status, file and delete calls take.
    /// </summary>
    string Enqueue(Guid applicationId, Guid userId, DanhMucSoDangKyCaBietQueryModel query, string fileName);

    string Enqueue(Guid applicationId, Guid userId, DanhMucNhapKhoQueryModel query, string fileName);

    /// <summary>
    /// The context is passed as null at enqueue time; Hangfire supplies it when the job runs, and
    /// the job id is read from it. Retries are off, so a failed export stays failed and is never
    /// run again by itself.
    /// </summary>
    [Hangfire.AutomaticRetry(Attempts = 0)]
    Task RunAsync(PerformContext? context, Guid applicationId, DanhMucSoDangKyCaBietQueryModel query, string fileName);

    [Hangfire.AutomaticRetry(Attempts = 0)]
    Task RunWarehouseIntakeAsync(PerformContext? context, Guid applicationId, DanhMucNhapKhoQueryModel query, string fileName);

    /// <summary>
    /// The calling user is passed with each call so access to the job can be checked against it.
    /// Each of these throws KeyNotFoundException for an unknown job and UnauthorizedAccessException
    /// when the actor is neither the owner nor a super user.
    /// </summary>
    LibraryReportJobStatus GetStatus(string jobId, RequestUser actor);

    LibraryReportJobFile GetFile(string jobId, RequestUser actor);

    void DeleteFile(string jobId, RequestUser actor);
}
