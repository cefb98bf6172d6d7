using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;

namespace SLibrary.Tests;

/// <summary>
/// Starts the program as its README does, on a database of its own that is dropped at the end,
/// and a storage folder of its own.
/// </summary>
public class SLibraryFactory : WebApplicationFactory<Program>
{
    public readonly Guid ApplicationId = Guid.NewGuid();
    public readonly string Database = "slibrary_test_" + Guid.NewGuid().ToString("N")[..12];
    public readonly string StoragePath = Path.Combine(Path.GetTempPath(), "slibrary-storage-" + Guid.NewGuid().ToString("N"));

    public string ConnectionString => $"Server=127.0.0.1;Port=3306;Database={Database};User=slibrary;Password=slibrary;GuidFormat=Char36";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
        builder.UseSetting("FileMngDBSettings:ConnectionString", ConnectionString);
        builder.UseSetting("FileSettings:StoragePath", StoragePath);
        builder.UseSetting("ElasticSearchSettings:IndexName", Database);
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        await using var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;User=slibrary;Password=slibrary");
        await connection.OpenAsync();
        await new MySqlCommand($"DROP DATABASE IF EXISTS `{Database}`", connection).ExecuteNonQueryAsync();
    }
}
