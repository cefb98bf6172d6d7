/*
 * Builds where an uploaded file is stored on disk and the URL it is served from. Both sit under a
 * folder for each application and UTC year, month and day, and the date is also added to the file
 * name.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.FileManagementService.Business;
using System;
using System.IO;

namespace GALREVAN.VelneRenDigitization.ExtendBusiness.Handlers;

public class FilePathProvider : IFilePathProvider
{
    private readonly FileSettings _fileSettings;

    public FilePathProvider(FileSettings settings)
    {
        _fileSettings = settings;
    }

    public virtual string GetFilePath(Guid applicationId, string fileName)
    {
        var now = DateTime.UtcNow;
        var fileExt = Path.GetExtension(fileName);
        var fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
        // Month and day are not zero-padded, so month 3 appears as 3, not 03; the same stamp is
        // repeated in the folder path.
        fileName = $"{fileNameOnly}-{now.Year}-{now.Month}-{now.Day}{fileExt}";
        var storageFilePath = Path.Combine(applicationId.ToString(), now.Year.ToString(), now.Month.ToString(), now.Day.ToString(), fileName);
        var filePath = Path.Combine(_fileSettings.StoragePath, storageFilePath);
        var folder = Path.GetDirectoryName(filePath);

        // Create the directory if it doesn't exist
        if (!Directory.Exists(folder))
        {
            // CreateDirectory also builds any missing parent folders, so the first file of a day
            // creates the whole date tree.
            Directory.CreateDirectory(folder);
        }
        return filePath;
    }

    public virtual string GetFileUrl(Guid applicationId, string fileName)
    {
        // Reads the clock separately from GetFilePath, so a pair of calls around UTC midnight can
        // produce different dates in the path and the URL.
        var currentDateTime = DateTime.UtcNow;
        var fileExt = Path.GetExtension(fileName);
        var fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
        fileName = $"{fileNameOnly}-{currentDateTime.Year}-{currentDateTime.Month}-{currentDateTime.Day}{fileExt}";
        return $"{_fileSettings.StorageUrl}/{applicationId}/{currentDateTime.Year}/{currentDateTime.Month}/{currentDateTime.Day}/{fileName}";
    }

    public virtual string GetStoragePath()
    {
        return _fileSettings.StoragePath;
    }

    public virtual string GetStorageUrl()
    {
        return _fileSettings.StorageUrl;
    }
}
