/*
 * Hosts a web API that is built by reflection over the services that
 * RegisterSLibraryExtendComponents adds, after the database context, in-memory Hangfire, the file
 * settings and MakerServices are registered. Before it serves requests, it creates the MariaDB
 * database and runs the schema script. It also serves stored files under the path of StorageUrl.
 * Every route goes through InvokeAsync, which binds each parameter with BindParameter and calls
 * the method on a service resolved from the request's services. It then turns the outcome into a
 * 400 for an ArgumentException, a file download for a MemoryStream (typed by FileKind), or JSON.
 */
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExtendBusiness;
using Hangfire;
using Hangfire.InMemory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using MySqlConnector;
using Newtonsoft.Json;

// The number formats in the exports assume a culture whose group separator is ",".
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
var services = builder.Services;
var connectionString = configuration.GetConnectionString("DefaultConnection");

services.AddDbContext<SLibraryDbContext>(options => options.UseMySql(connectionString, ServerVersion.Parse("10.11-mariadb")));
services.AddHangfire(config => config.UseInMemoryStorage());
services.AddHangfireServer();
var fileSettings = configuration.GetSection("FileSettings").Get<FileSettings>();
services.AddSingleton(fileSettings);
MakerServices.Register(services);
// The count taken here lets the next step keep only the registrations added by the extend
// registration, so the DbContext, Hangfire and MakerServices registrations get no routes.
var registeredBefore = services.Count;
services.RegisterSLibraryExtendComponents(configuration);
// Distinct keeps a service type that is registered twice from having its routes mapped twice.
var jobServiceTypes = services.Skip(registeredBefore).Select(x => x.ServiceType).Distinct().ToList();

var app = builder.Build();

// This runs before app.Run, so the schema exists before the first request, and a failing script
// stops startup.
await CreateSchemaAsync(connectionString, Path.Combine(AppContext.BaseDirectory, "DB", "schema.sql"));

// PhysicalFileProvider needs its root directory to exist, so the directory is created first.
Directory.CreateDirectory(fileSettings.StoragePath);
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.GetFullPath(fileSettings.StoragePath)),
    RequestPath = new Uri(fileSettings.StorageUrl).AbsolutePath.TrimEnd('/'),
    ServeUnknownFileTypes = true
});

// One route per public method of every service that the registration adds:
// /api/{applicationId}/{service without its leading I}/{method}[/{parameter count} when the name is overloaded].
foreach (var serviceType in jobServiceTypes)
{
    // DeclaredOnly leaves out methods inherited from base interfaces, and IsSpecialName drops
    // property and event accessors, so only the interface's own plain methods become routes.
    var methods = serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(x => !x.IsSpecialName).ToList();
    // For example, IReaderService becomes ReaderService, while a class type keeps its full name.
    var serviceName = serviceType.IsInterface && serviceType.Name.StartsWith('I') ? serviceType.Name[1..] : serviceType.Name;
    foreach (var method in methods)
    {
        var route = $"/api/{{applicationId:guid}}/{serviceName}/{method.Name}";
        // Overloads are told apart by their parameter count: Export(a) and Export(a, b) map to
        // .../Export/1 and .../Export/2.
        if (methods.Count(x => x.Name == method.Name) > 1)
        {
            route += "/" + method.GetParameters().Length;
        }
        app.MapMethods(route, new[] { "GET", "POST" }, async (HttpContext context) => await (await InvokeAsync(context, serviceType, method)).ExecuteAsync(context));
    }
}

app.Run();

static async Task<IResult> InvokeAsync(HttpContext context, Type serviceType, MethodInfo method)
{
    var request = context.Request;
    // The body is read once, either as a form or as text, and the result is passed to every
    // parameter, because the request stream can only be read once.
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    var body = form == null ? await new StreamReader(request.Body).ReadToEndAsync() : null;
    var arguments = method.GetParameters().Select(parameter => BindParameter(context, parameter, form, body)).ToArray();
    object result;
    try
    {
        // A synchronous method's exception arrives wrapped by Invoke in a
        // TargetInvocationException, which is why the filter also checks InnerException; an
        // awaited task's exception arrives unwrapped.
        result = method.Invoke(context.RequestServices.GetRequiredService(serviceType), arguments);
        if (result is Task task)
        {
            await task;
            // The task's result is read by reflection, since its type argument is only known at
            // run time.
            result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
        }
    }
    catch (Exception exception) when (exception is ArgumentException || exception.InnerException is ArgumentException)
    {
        // Only argument errors become a 400 with their message; any other exception propagates out
        // of the endpoint.
        return Results.BadRequest((exception as ArgumentException ?? exception.InnerException).Message);
    }
    if (result is MemoryStream stream)
    {
        var bytes = stream.ToArray();
        var (contentType, extension) = FileKind(bytes);
        // The download is named after the method: an Export method that returns PDF bytes gives
        // "Export.pdf".
        return Results.File(bytes, contentType, method.Name + extension);
    }
    // A null result gives an empty 200; anything else is serialized with Newtonsoft.Json.
    return result == null ? Results.Ok() : Results.Content(JsonConvert.SerializeObject(result), "application/json");
}

// Binds one job argument: the route's application id, the upload, the signed-in user, a plain value from the
// query string (or form), or a model from the JSON body (or, for uploads, from the form's fields and files).
static object BindParameter(HttpContext context, ParameterInfo parameter, IFormCollection form, string body)
{
    var request = context.Request;
    var type = parameter.ParameterType;
    var name = parameter.Name;
    if (type == typeof(Guid) && name == "applicationId")
    {
        // The guid route constraint ensures this value parses.
        return Guid.Parse((string)context.GetRouteValue("applicationId"));
    }
    if (type == typeof(IFormFile))
    {
        // The file is found by the parameter's name, with the first uploaded file as a fallback;
        // without a form, the result is null.
        return form?.Files.GetFile(name) ?? form?.Files.FirstOrDefault();
    }
    if (type == typeof(RequestUser))
    {
        return SignInStandIn.GetRequestUser(request);
    }
    var plain = Nullable.GetUnderlyingType(type) ?? type;
    if (plain.IsPrimitive || plain.IsEnum || plain == typeof(string) || plain == typeof(Guid) || plain == typeof(DateTime) || plain == typeof(decimal))
    {
        // A query-string value takes precedence over a form field with the same name.
        string text = request.Query.TryGetValue(name, out var query) ? query.ToString() : form?[name].ToString();
        if (string.IsNullOrEmpty(text))
        {
            // A missing or empty value gives the parameter's default, otherwise default(T): 0,
            // false or Guid.Empty, and null for a Nullable type, because Activator.CreateInstance
            // returns null for Nullable<T>.
            return parameter.HasDefaultValue ? parameter.DefaultValue : type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        return System.ComponentModel.TypeDescriptor.GetConverter(plain).ConvertFromInvariantString(text);
    }
    if (type.Namespace == "Nest")
    {
        // Parameters whose type is in the Nest namespace are read with NEST's own serializer
        // instead of Newtonsoft; an empty body is read as "{}".
        return new Nest.ElasticClient().RequestResponseSerializer.Deserialize(type, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body ?? "{}")));
    }
    if (form != null)
    {
        // The model needs a parameterless constructor.
        var model = Activator.CreateInstance(type);
        foreach (var property in type.GetProperties().Where(x => x.CanWrite))
        {
            if (property.PropertyType == typeof(IFormFile))
            {
                property.SetValue(model, form.Files.GetFile(property.Name) ?? form.Files.FirstOrDefault());
            }
            else if (form.TryGetValue(property.Name, out var value))
            {
                var text = value.ToString();
                // Non-string fields are parsed as JSON: startCode=5 gives an int? of 5, and
                // codes=["A","B"] gives a list of two codes.
                property.SetValue(model, property.PropertyType == typeof(string) ? text : JsonConvert.DeserializeObject(text, property.PropertyType));
            }
        }
        return model;
    }
    // A blank body gives a new instance with default property values.
    return string.IsNullOrWhiteSpace(body) ? Activator.CreateInstance(type) : JsonConvert.DeserializeObject(body, type);
}

// Tells the download's content type from its bytes: PDF, a Word or Excel package, or another zip.
static (string, string) FileKind(byte[] bytes)
{
    // This is the "%PDF" header.
    if (bytes.Length > 4 && bytes[0] == '%' && bytes[1] == 'P' && bytes[2] == 'D' && bytes[3] == 'F')
    {
        return ("application/pdf", ".pdf");
    }
    // "PK" marks a zip archive; Word and Excel files are zips that are told apart by their main
    // part.
    if (bytes.Length > 2 && bytes[0] == 'P' && bytes[1] == 'K')
    {
        using var zip = new ZipArchive(new MemoryStream(bytes));
        if (zip.GetEntry("word/document.xml") != null)
        {
            return ("application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".docx");
        }
        if (zip.GetEntry("xl/workbook.xml") != null)
        {
            return ("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ".xlsx");
        }
        return ("application/zip", ".zip");
    }
    // An unknown kind has no extension, so the download is named after the method alone.
    return ("application/octet-stream", "");
}

// Creates the database if it is missing, then runs the schema script: its statements create what is missing
// and (re)define the view and the stored procedures. Statements are separated by a line that holds only ";;".
static async Task CreateSchemaAsync(string connectionString, string schemaPath)
{
    var builder = new MySqlConnectionStringBuilder(connectionString);
    var database = builder.Database;
    // The first connection has no database in it, because that database may not exist yet.
    builder.Database = "";
    await using (var server = new MySqlConnection(builder.ConnectionString))
    {
        await server.OpenAsync();
        await new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{database}` CHARACTER SET utf8mb4", server).ExecuteNonQueryAsync();
    }
    await using var connection = new MySqlConnection(connectionString);
    await connection.OpenAsync();
    // Statements are split on ";;" lines, not on ";", so that procedure bodies with inner
    // semicolons stay whole. Chunks that hold only blank lines or "--" comments are dropped, so
    // that no empty command is sent.
    foreach (var statement in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(schemaPath), @"^;;\s*$", System.Text.RegularExpressions.RegexOptions.Multiline)
                 .Where(x => x.Split('\n').Any(line => line.Trim().Length > 0 && !line.Trim().StartsWith("--"))))
    {
        await new MySqlCommand(statement, connection).ExecuteNonQueryAsync();
    }
}

public partial class Program
{
}
