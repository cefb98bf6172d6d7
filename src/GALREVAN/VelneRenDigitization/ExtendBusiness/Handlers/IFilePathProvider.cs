/*
 * Contract that maps a file name within an application to a storage path and URL, and also gives
 * the storage root path and URL.
 */
using System;

namespace GALREVAN.VelneRenDigitization.ExtendBusiness.Handlers;

public interface IFilePathProvider
{
    string GetFilePath(Guid applicationId, string fileName);
    string GetFileUrl(Guid applicationId, string fileName);
     string GetStoragePath();
     string GetStorageUrl();
}
