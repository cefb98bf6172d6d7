// Stand-in for an Elasticsearch server: evaluates the query DSL, sorting and search_after
// against stored documents.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ElasticSearchStub;

/// <summary>A request the stand-in cannot read; answered as an Elasticsearch 400 error.</summary>
public sealed class QueryException(string type, string reason) : Exception(reason)
{
    public string Type { get; } = type;
}

/// <summary>Query matching, field lookup, value comparison and sorting.</summary>
public static partial class QueryEvaluator
{
    private static readonly string[] IgnoredKeys = { "boost", "_name" };

    /// <summary>True when the document matches the query clause (null matches everything).</summary>
    public static bool Matches(JsonNode query, StoredDocument doc)
    {
        if (query == null)
            return true;
        if (query is not JsonObject clause || clause.Count != 1)
            throw new QueryException("parsing_exception", "a query must be an object with exactly one query type");
        var (type, body) = clause.First();
        switch (type)
        {
            case "match_all":
                return true;
            case "match_none":
                return false;
            case "bool":
                return MatchesBool(AsObject(body, type), doc);
            case "term":
            {
                var (field, spec) = SingleField(body, type);
                var value = spec is JsonObject o ? o["value"] : spec;
                var ignoreCase = spec is JsonObject o2 && o2["case_insensitive"]?.GetValue<bool>() == true;
                var text = NodeText(value);
                var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // The whole stored value must equal the term, so a term never matches a single
                // word inside a longer text; Elasticsearch compares a term against the indexed
                // tokens, so on an analyzed text field it can match one word of the value.
                return Values(doc, field).Any(v => string.Equals(Text(v), text, comparison));
            }
            case "terms":
            {
                var (field, spec) = SingleField(body, type);
                if (spec is not JsonArray list)
                    throw new QueryException("parsing_exception", "[terms] query expects an array of values");
                var wanted = list.Select(NodeText).Where(t => t != null).ToHashSet(StringComparer.Ordinal);
                return Values(doc, field).Any(v => wanted.Contains(Text(v)));
            }
            case "range":
            {
                var (field, spec) = SingleField(body, type);
                var bounds = AsObject(spec, type);
                return Values(doc, field).Any(v => InRange(Text(v), bounds));
            }
            case "match":
            {
                var (field, spec) = SingleField(body, type);
                var text = spec is JsonObject o ? NodeText(o["query"]) : NodeText(spec);
                var all = spec is JsonObject o2 && string.Equals(NodeText(o2["operator"]), "and", StringComparison.OrdinalIgnoreCase);
                return MatchesText(Values(doc, field), text, all);
            }
            case "multi_match":
            {
                var spec = AsObject(body, type);
                var all = string.Equals(NodeText(spec["operator"]), "and", StringComparison.OrdinalIgnoreCase);
                var values = spec["fields"] is JsonArray fields
                    ? fields.SelectMany(f => Values(doc, NodeText(f).Split('^')[0])).ToList()
                    : Leaves(doc.Source).ToList();
                return MatchesText(values, NodeText(spec["query"]), all);
            }
            case "ids":
            {
                var values = AsObject(body, type)["values"] as JsonArray ?? new JsonArray();
                return values.Any(v => NodeText(v) == doc.Id);
            }
            case "exists":
                return Values(doc, NodeText(AsObject(body, type)["field"])).Count > 0;
            // Query types other than those handled above are rejected as unknown in this stub,
            // while Elasticsearch accepts many more, such as prefix, wildcard, nested and
            // query_string.
            default:
                throw new QueryException("parsing_exception", $"unknown query [{type}]");
        }
    }

    private static bool MatchesBool(JsonObject body, StoredDocument doc)
    {
        var must = Clauses(body["must"]).Concat(Clauses(body["filter"])).ToList();
        var should = Clauses(body["should"]).ToList();
        if (!must.All(q => Matches(q, doc)))
            return false;
        if (Clauses(body["must_not"]).Any(q => Matches(q, doc)))
            return false;
        var minimum = body["minimum_should_match"] is { } m
            ? MinimumShouldMatch(NodeText(m), should.Count)
            : should.Count > 0 && must.Count == 0 ? 1 : 0;
        return minimum == 0 || should.Count(q => Matches(q, doc)) >= minimum;
    }

    /// <summary>"2", "-1", "50%" or "-25%" against the number of should clauses.</summary>
    private static int MinimumShouldMatch(string spec, int count)
    {
        var percent = spec.EndsWith('%');
        var n = int.Parse(percent ? spec[..^1] : spec, CultureInfo.InvariantCulture);
        if (percent)
            n = n * count / 100;
        return n < 0 ? Math.Max(0, count + n) : n;
    }

    private static IEnumerable<JsonNode> Clauses(JsonNode node) =>
        node switch
        {
            null => Enumerable.Empty<JsonNode>(),
            JsonArray array => array,
            _ => new[] { node }
        };

    private static JsonObject AsObject(JsonNode node, string type) =>
        node as JsonObject ?? throw new QueryException("parsing_exception", $"[{type}] query malformed, expected an object");

    /// <summary>The one field property of a term/terms/range/match body (boost and _name aside).</summary>
    private static (string Field, JsonNode Spec) SingleField(JsonNode body, string type)
    {
        var fields = AsObject(body, type).Where(p => !IgnoredKeys.Contains(p.Key)).ToList();
        if (fields.Count != 1)
            throw new QueryException("parsing_exception", $"[{type}] query expects exactly one field");
        return (fields[0].Key, fields[0].Value);
    }

    private static bool InRange(string value, JsonObject bounds)
    {
        foreach (var (op, bound) in bounds)
        {
            var limit = NodeText(bound);
            // Bound options other than the four comparisons are skipped, so "format" and
            // "time_zone" have no effect here, unlike Elasticsearch. Date math such as "now-1d"
            // does not parse as a date or a number, so it falls back to an ordinal text comparison
            // instead of being resolved as Elasticsearch does.
            if (limit == null || op is not ("gte" or "gt" or "lte" or "lt"))
                continue;
            var c = Compare(value, limit);
            var ok = op switch { "gte" => c >= 0, "gt" => c > 0, "lte" => c <= 0, _ => c < 0 };
            if (!ok)
                return false;
        }
        return true;
    }

    private static bool MatchesText(IEnumerable<JsonElement> values, string query, bool all)
    {
        var words = WordSplit().Split(query ?? "").Where(w => w.Length > 0).Select(w => w.ToLowerInvariant()).ToList();
        if (words.Count == 0)
            return false;
        var texts = values.Select(v => Text(v).ToLowerInvariant()).ToList();
        // A query word matches any substring of a value, so "art" finds "party". Elasticsearch
        // matches whole analyzed tokens only, so there it would not. No fuzziness or synonyms are
        // applied here either.
        bool Found(string w) => texts.Any(t => t.Contains(w, StringComparison.Ordinal));
        return all ? words.All(Found) : words.Any(Found);
    }

    private static IEnumerable<JsonElement> Leaves(JsonElement node) =>
        node.ValueKind switch
        {
            JsonValueKind.Object => node.EnumerateObject().SelectMany(p => Leaves(p.Value)),
            JsonValueKind.Array => node.EnumerateArray().SelectMany(Leaves),
            JsonValueKind.Null => Enumerable.Empty<JsonElement>(),
            _ => new[] { node }
        };

    /// <summary>
    /// The leaf values at a dotted field path (a ".keyword" suffix names the same field; arrays are
    /// flattened; "_id" is the document id).
    /// </summary>
    public static List<JsonElement> Values(StoredDocument doc, string field)
    {
        var result = new List<JsonElement>();
        field = BaseField(field);
        if (field == "_id")
            result.Add(JsonSerializer.SerializeToElement(doc.Id));
        else
            Collect(doc.Source, field.Split('.'), 0, result);
        return result;
    }

    public static string BaseField(string field) =>
        field.EndsWith(".keyword", StringComparison.Ordinal) ? field[..^".keyword".Length] : field;

    private static void Collect(JsonElement node, string[] parts, int start, List<JsonElement> result)
    {
        if (node.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in node.EnumerateArray())
                Collect(item, parts, start, result);
            return;
        }
        if (start == parts.Length)
        {
            if (node.ValueKind is not (JsonValueKind.Null or JsonValueKind.Object))
                result.Add(node);
            return;
        }
        if (node.ValueKind != JsonValueKind.Object)
            return;
        // A key may itself hold dots, so every split of the remaining path is tried.
        for (var end = start; end < parts.Length; end++)
            if (node.TryGetProperty(string.Join('.', parts, start, end - start + 1), out var child))
                Collect(child, parts, end + 1, result);
    }

    /// <summary>The text of a stored value: a string's content, else its JSON text.</summary>
    public static string Text(JsonElement value) =>
        value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();

    /// <summary>The text of a request value: a string's content, else its JSON text (null for null).</summary>
    public static string NodeText(JsonNode node) =>
        node == null ? null
        : node is JsonValue v && v.TryGetValue<string>(out var s) ? s
        : node.ToJsonString();

    /// <summary>Dates as dates, numbers as numbers (a date against a number as epoch millis), else ordinal.</summary>
    public static int Compare(string a, string b)
    {
        var dateA = TryDate(a, out var da);
        var dateB = TryDate(b, out var db);
        if (dateA && dateB)
            return da.CompareTo(db);
        if (TryNumber(a, dateA, da, out var na) && TryNumber(b, dateB, db, out var nb))
            return na.CompareTo(nb);
        return string.CompareOrdinal(a, b);
    }

    private static bool TryNumber(string s, bool isDate, DateTimeOffset date, out double value)
    {
        if (isDate)
        {
            value = date.ToUnixTimeMilliseconds();
            return true;
        }
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Parses an ISO date; a date without zone is taken as UTC, as Elasticsearch does.</summary>
    public static bool TryDate(string s, out DateTimeOffset value)
    {
        value = default;
        return s != null && IsoDate().IsMatch(s)
            && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out value);
    }

    /// <summary>
    /// A stored value as Elasticsearch reports it in sort values and bucket keys: dates of a
    /// non-keyword field as epoch millis, numbers as numbers, others as strings.
    /// </summary>
    public static JsonNode ReportedValue(JsonElement value, string field)
    {
        if (value.ValueKind == JsonValueKind.String && !field.EndsWith(".keyword", StringComparison.Ordinal)
            && TryDate(value.GetString(), out var date))
            return JsonValue.Create(date.ToUnixTimeMilliseconds());
        return value.ValueKind == JsonValueKind.String ? JsonValue.Create(value.GetString()) : JsonNode.Parse(value.GetRawText());
    }

    /// <summary>One sort field with its direction.</summary>
    public sealed record SortField(string Field, bool Descending);

    /// <summary>Reads "sort": an array (or one item) of field names, {"f": "asc"} or {"f": {"order": "desc"}}.</summary>
    public static List<SortField> ParseSort(JsonNode sort)
    {
        var fields = new List<SortField>();
        foreach (var item in Clauses(sort))
        {
            if (item is JsonObject o)
            {
                foreach (var (field, spec) in o)
                {
                    var order = spec is JsonObject so ? NodeText(so["order"]) : NodeText(spec);
                    fields.Add(new SortField(field, order == null ? field == "_score" : order == "desc"));
                }
            }
            else
            {
                var field = NodeText(item);
                fields.Add(new SortField(field, field == "_score"));
            }
        }
        return fields;
    }

    /// <summary>The sort values of a document: per field the smallest (asc) or largest (desc) value, null when missing.</summary>
    public static List<JsonNode> SortValues(StoredDocument doc, List<SortField> sort) =>
        sort.Select(s => s.Field switch
        {
            "_score" => JsonValue.Create(1.0),
            "_doc" => JsonValue.Create(doc.SeqNo),
            _ => Values(doc, s.Field)
                .Select(v => ReportedValue(v, s.Field))
                .OrderBy(v => v, Comparer<JsonNode>.Create((a, b) => s.Descending ? Compare(NodeText(b), NodeText(a)) : Compare(NodeText(a), NodeText(b))))
                .FirstOrDefault()
        }).ToList();

    /// <summary>Compares two sort-value lists in sort order; missing values come last either way.</summary>
    public static int CompareSortValues(List<JsonNode> a, List<JsonNode> b, List<SortField> sort)
    {
        for (var i = 0; i < sort.Count; i++)
        {
            var x = i < a.Count ? NodeText(a[i]) : null;
            var y = i < b.Count ? NodeText(b[i]) : null;
            var c = x == null ? (y == null ? 0 : 1)
                : y == null ? -1
                : sort[i].Descending ? Compare(y, x) : Compare(x, y);
            if (c != 0)
                return c;
        }
        return 0;
    }

    [GeneratedRegex(@"[^\p{L}\p{N}]+")]
    private static partial Regex WordSplit();

    [GeneratedRegex(@"^\d{4}-\d{2}-\d{2}([T ]\d{2}(:\d{2}(:\d{2}([.,]\d+)?)?)?)?(Z|[+-]\d{2}(:?\d{2})?)?$")]
    private static partial Regex IsoDate();
}
