/*
 * Starts the program through the factory. Every service type that RegisterSLibraryExtendComponents
 * adds to a fresh collection must also resolve from the running app, and one of the registered
 * routes must be mapped.
 */
using GALREVAN.SLibrary.ExtendBusiness;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

public class StartTests : IClassFixture<SLibraryFactory>
{
    private readonly SLibraryFactory _factory;

    public StartTests(SLibraryFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task ProgramStartsAndEveryRegisteredServiceResolves()
    {
        var client = _factory.CreateClient();
        var registered = new ServiceCollection();
        // An empty configuration is enough, because only the descriptors' service types are read.
        registered.RegisterSLibraryExtendComponents(new ConfigurationBuilder().Build());

        using var scope = _factory.Services.CreateScope();
        foreach (var descriptor in registered)
        {
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
        }
        var response = await client.GetAsync($"/api/{_factory.ApplicationId}/BorrowStatusService/GetFileTemplate");
        // Any status but 404 shows the route exists; the content is not checked.
        Assert.NotEqual(System.Net.HttpStatusCode.NotFound, response.StatusCode);
    }
}
