// Stand-in for an Elasticsearch server: an HTTP front answering the Elasticsearch 7 REST calls
// that SLibrary and NEST 7.17 send, from documents kept in memory.
// Start: dotnet run --project stubs/ElasticSearch [-- PORT | --urls http://127.0.0.1:PORT]
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using ElasticSearchStub;

var port = args.FirstOrDefault(a => int.TryParse(a, out _));
var builder = WebApplication.CreateBuilder(args.Where(a => a != port).ToArray());
if (port != null)
    builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:9200");
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var app = builder.Build();
var store = new DocumentStore();
var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var shards = () => new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 };

// NEST 7.14+ checks this header on its first call; Basic auth headers are simply not looked at.
app.Use(async (context, next) =>
{
    context.Response.Headers["X-elastic-product"] = "Elasticsearch";
    try
    {
        await next();
    }
    catch (Exception e) when (e is QueryException or JsonException or FormatException or InvalidOperationException)
    {
        var type = e is QueryException q ? q.Type : "parsing_exception";
        await Write(context, Error(type, e.Message, 400), 400);
    }
});

app.MapGet("/", () => Json(new JsonObject
{
    ["name"] = Environment.MachineName,
    ["cluster_name"] = "elasticsearch-stand-in",
    ["cluster_uuid"] = "stand-in",
    ["version"] = new JsonObject
    {
        ["number"] = "7.17.5",
        ["build_flavor"] = "default",
        ["build_type"] = "stand-in",
        ["build_hash"] = "stand-in",
        ["build_date"] = "2022-06-23T21:57:28.736740635Z",
        ["build_snapshot"] = false,
        ["lucene_version"] = "8.11.1",
        ["minimum_wire_compatibility_version"] = "6.8.0",
        ["minimum_index_compatibility_version"] = "6.0.0-beta1"
    },
    ["tagline"] = "You Know, for Search"
}));
app.MapMethods("/", new[] { "HEAD" }, () => Results.Ok());

// Indices.
app.MapPut("/{index}", (string index) => store.Create(index)
    ? Json(new JsonObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = index })
    : Json(Error("resource_already_exists_exception", $"index [{index}] already exists", 400, index), 400));
app.MapMethods("/{index}", new[] { "HEAD" }, (string index) => store.Exists(index) ? Results.Ok() : Results.NotFound());
// Aliases, mappings and settings are always empty here, and creating an index ignores its request
// body; real Elasticsearch applies the sent settings and mappings and returns them.
app.MapGet("/{index}", (string index) => store.Exists(index)
    ? Json(new JsonObject { [index] = new JsonObject { ["aliases"] = new JsonObject(), ["mappings"] = new JsonObject(), ["settings"] = new JsonObject() } })
    : Json(IndexNotFound(index), 404));
app.MapDelete("/{index}", (string index) => store.Delete(index)
    ? Json(new JsonObject { ["acknowledged"] = true })
    : Json(IndexNotFound(index), 404));
// Refresh only checks that the index exists: stored documents are searchable as soon as they are
// written, whereas real Elasticsearch shows them to search only after a refresh.
app.MapMethods("/{index}/_refresh", new[] { "GET", "POST" }, (string index) => store.Exists(index)
    ? Json(new JsonObject { ["_shards"] = shards() })
    : Json(IndexNotFound(index), 404));
app.MapMethods("/_refresh", new[] { "GET", "POST" }, () => Json(new JsonObject { ["_shards"] = shards() }));

// Documents.
app.MapMethods("/{index}/_doc/{id}", new[] { "PUT", "POST" }, async (HttpContext context, string index, string id) =>
{
    var result = IndexDocument(index, id, await ReadJsonElement(context.Request), out var created);
    return Json(result, created ? 201 : 200);
});
app.MapPost("/{index}/_doc", async (HttpContext context, string index) =>
{
    var result = IndexDocument(index, NewId(), await ReadJsonElement(context.Request), out _);
    return Json(result, 201);
});
app.MapGet("/{index}/_doc/{id}", (string index, string id) =>
{
    var doc = store.Get(index, id);
    if (doc == null)
        return store.Exists(index)
            ? Json(new JsonObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["found"] = false }, 404)
            : Json(IndexNotFound(index), 404);
    return Json(new JsonObject
    {
        ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = doc.Version,
        ["_seq_no"] = doc.SeqNo, ["_primary_term"] = 1, ["found"] = true, ["_source"] = Node(doc.Source)
    });
});
app.MapDelete("/{index}/_doc/{id}", (string index, string id) =>
{
    var (result, status) = DeleteDocument(index, id);
    return Json(result, status);
});

// Bulk (NDJSON: index, create, delete).
app.MapMethods("/{index}/_bulk", new[] { "PUT", "POST" }, (HttpRequest request, string index) => Bulk(request, index));
app.MapMethods("/_bulk", new[] { "PUT", "POST" }, (HttpRequest request) => Bulk(request, null));

// Search and count.
app.MapMethods("/{index}/_search", new[] { "GET", "POST" }, async (HttpContext context, string index) =>
{
    var request = await ReadJson(context.Request) as JsonObject ?? new JsonObject();
    var typedKeys = context.Request.Query["typed_keys"] == "true";
    return Json(Search(index, request, typedKeys));
});
app.MapMethods("/{index}/_count", new[] { "GET", "POST" }, async (HttpContext context, string index) =>
{
    var request = await ReadJson(context.Request) as JsonObject ?? new JsonObject();
    // A missing index counts 0 here; real Elasticsearch answers index_not_found with a 404.
    var count = store.Snapshot(index).Count(d => QueryEvaluator.Matches(request["query"], d));
    return Json(new JsonObject { ["count"] = count, ["_shards"] = shards() });
});

app.Run();

JsonObject Search(string index, JsonObject request, bool typedKeys)
{
    // Searching a missing index gives zero hits here instead of the 404 that real Elasticsearch
    // returns.
    var matched = store.Snapshot(index).Where(d => QueryEvaluator.Matches(request["query"], d)).ToList();
    var from = request["from"] is { } f ? f.GetValue<int>() : 0;
    var size = request["size"] is { } s ? s.GetValue<int>() : 10;
    var sort = request["sort"] is { } sortNode ? QueryEvaluator.ParseSort(sortNode) : null;

    // Without a sort, hits come in write order and every score is 1.0; real Elasticsearch ranks
    // them by relevance score.
    IEnumerable<(StoredDocument Doc, List<JsonNode> SortValues)> page = matched.Select(d => (d, (List<JsonNode>)null));
    if (sort is { Count: > 0 })
    {
        var sorted = matched.Select(d => (Doc: d, SortValues: QueryEvaluator.SortValues(d, sort))).ToList();
        sorted.Sort((a, b) =>
        {
            var c = QueryEvaluator.CompareSortValues(a.SortValues, b.SortValues, sort);
            return c != 0 ? c : a.Doc.SeqNo.CompareTo(b.Doc.SeqNo);
        });
        if (request["search_after"] is JsonArray after)
        {
            var cursor = after.ToList();
            sorted = sorted.Where(x => QueryEvaluator.CompareSortValues(x.SortValues, cursor, sort) > 0).ToList();
        }
        page = sorted;
    }

    var hits = new JsonArray();
    foreach (var (doc, sortValues) in page.Skip(Math.Max(from, 0)).Take(Math.Max(size, 0)))
    {
        var hit = new JsonObject
        {
            ["_index"] = index, ["_type"] = "_doc", ["_id"] = doc.Id, ["_score"] = 1.0, ["_source"] = Node(doc.Source)
        };
        if (sortValues != null)
            hit["sort"] = new JsonArray(sortValues.Select(v => v?.DeepClone()).ToArray());
        hits.Add(hit);
    }

    // The total is always exact, with "eq"; real Elasticsearch by default stops counting at 10,000
    // and then reports "gte".
    var response = new JsonObject
    {
        ["took"] = 1,
        ["timed_out"] = false,
        ["_shards"] = shards(),
        ["hits"] = new JsonObject
        {
            ["total"] = new JsonObject { ["value"] = matched.Count, ["relation"] = "eq" },
            ["max_score"] = 1.0,
            ["hits"] = hits
        }
    };
    if ((request["aggs"] ?? request["aggregations"]) is JsonObject aggs)
        response["aggregations"] = TermsAggregator.Aggregate(aggs, matched, typedKeys);
    return response;
}

async Task<IResult> Bulk(HttpRequest request, string pathIndex)
{
    using var reader = new StreamReader(request.Body, Encoding.UTF8);
    var lines = (await reader.ReadToEndAsync()).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
    var items = new JsonArray();
    var errors = false;
    for (var i = 0; i < lines.Count; i++)
    {
        var (action, meta) = JsonNode.Parse(lines[i])!.AsObject().First();
        var index = QueryEvaluator.NodeText(meta?["_index"]) ?? pathIndex;
        var id = QueryEvaluator.NodeText(meta?["_id"]);
        JsonObject result;
        int status;
        switch (action)
        {
            case "index":
            case "create":
                using (var source = JsonDocument.Parse(lines[++i]))
                {
                    if (action == "create" && id != null && store.Get(index, id) != null)
                    {
                        var error = new JsonObject
                        {
                            ["type"] = "version_conflict_engine_exception",
                            ["reason"] = $"[{id}]: version conflict, document already exists", ["index"] = index
                        };
                        result = new JsonObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["error"] = error };
                        status = 409;
                        break;
                    }
                    result = IndexDocument(index, id ?? NewId(), source.RootElement, out var created);
                    status = created ? 201 : 200;
                }
                break;
            case "delete":
                (result, status) = DeleteDocument(index, id);
                break;
            default:
                // Bulk "update" actions are rejected here, although real Elasticsearch accepts
                // them.
                throw new QueryException("illegal_argument_exception", $"Malformed action/metadata line [{i + 1}], expected one of [create, delete, index] but found [{action}]");
        }
        result["status"] = status;
        errors |= status >= 300 && action != "delete";
        items.Add(new JsonObject { [action] = result });
    }
    return Json(new JsonObject { ["took"] = 1, ["errors"] = errors, ["items"] = items });
}

JsonObject IndexDocument(string index, string id, JsonElement source, out bool created)
{
    var doc = store.Put(index, id, source, out created);
    return WriteResult(index, doc, created ? "created" : "updated");
}

(JsonObject Result, int Status) DeleteDocument(string index, string id)
{
    var doc = store.Remove(index, id);
    if (doc == null)
        return (new JsonObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = "not_found", ["_shards"] = shards() }, 404);
    var result = WriteResult(index, doc, "deleted");
    result["_version"] = doc.Version + 1;
    return (result, 200);
}

JsonObject WriteResult(string index, StoredDocument doc, string result) => new()
{
    ["_index"] = index, ["_type"] = "_doc", ["_id"] = doc.Id, ["_version"] = doc.Version, ["result"] = result,
    ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
    ["_seq_no"] = doc.SeqNo, ["_primary_term"] = 1
};

async Task<JsonElement> ReadJsonElement(HttpRequest request)
{
    using var reader = new StreamReader(request.Body, Encoding.UTF8);
    var text = await reader.ReadToEndAsync();
    using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
    return document.RootElement.Clone();
}

async Task<JsonNode> ReadJson(HttpRequest request) => JsonNode.Parse((await ReadJsonElement(request)).GetRawText());

JsonNode Node(JsonElement element) => JsonNode.Parse(element.GetRawText());

string NewId() => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');

JsonObject Error(string type, string reason, int status, string index = null)
{
    var cause = new JsonObject { ["type"] = type, ["reason"] = reason };
    if (index != null)
        cause["index"] = index;
    return new JsonObject
    {
        ["error"] = new JsonObject { ["root_cause"] = new JsonArray(cause.DeepClone()), ["type"] = type, ["reason"] = reason },
        ["status"] = status
    };
}

JsonObject IndexNotFound(string index) => Error("index_not_found_exception", $"no such index [{index}]", 404, index);

IResult Json(JsonObject body, int status = 200) =>
    Results.Text(body.ToJsonString(jsonOptions), "application/json; charset=UTF-8", Encoding.UTF8, status);

Task Write(HttpContext context, JsonObject body, int status)
{
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=UTF-8";
    return context.Response.WriteAsync(body.ToJsonString(jsonOptions));
}
