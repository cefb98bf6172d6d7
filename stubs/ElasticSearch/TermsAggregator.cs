// Stand-in for an Elasticsearch server: computes "terms" aggregations over matched documents.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElasticSearchStub;

/// <summary>Evaluates the "aggs"/"aggregations" part of a search request ("terms" only, sub-aggregations allowed).</summary>
public static class TermsAggregator
{
    private sealed record Bucket(JsonNode Key, string KeyAsString, List<StoredDocument> Docs);

    /// <summary>The "aggregations" object of the answer; names get a "type#" prefix when typedKeys.</summary>
    public static JsonObject Aggregate(JsonObject aggs, List<StoredDocument> docs, bool typedKeys)
    {
        var result = new JsonObject();
        foreach (var (name, node) in aggs)
        {
            // Any aggregation type other than terms throws here; real Elasticsearch serves many
            // others, such as range, date_histogram and avg.
            if (node is not JsonObject spec || spec["terms"] is not JsonObject terms)
                throw new QueryException("parsing_exception",
                    $"aggregation [{name}]: only [terms] aggregations are served by this stand-in");
            var (type, value) = Terms(terms, spec["aggs"] ?? spec["aggregations"], docs, typedKeys);
            result[typedKeys ? $"{type}#{name}" : name] = value;
        }
        return result;
    }

    private static (string Type, JsonObject Value) Terms(JsonObject terms, JsonNode subAggs, List<StoredDocument> docs, bool typedKeys)
    {
        var field = QueryEvaluator.NodeText(terms["field"])
            ?? throw new QueryException("parsing_exception", "[terms] aggregation requires a field");
        var size = terms["size"] is { } s ? int.Parse(QueryEvaluator.NodeText(s)) : 10;
        var minDocCount = terms["min_doc_count"] is { } m ? int.Parse(QueryEvaluator.NodeText(m)) : 1;

        // Each document counts once per distinct value of the field.
        var groups = new Dictionary<string, Bucket>(StringComparer.Ordinal);
        foreach (var doc in docs)
        {
            foreach (var value in QueryEvaluator.Values(doc, field))
            {
                var key = QueryEvaluator.ReportedValue(value, field);
                var text = QueryEvaluator.NodeText(key);
                if (!groups.TryGetValue(text, out var bucket))
                {
                    // A date is keyed by epoch millis, with its text beside it.
                    var keyAsString = value.ValueKind == JsonValueKind.String && key.GetValueKind() == JsonValueKind.Number
                        ? DateTimeOffset.FromUnixTimeMilliseconds(key.GetValue<long>()).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")
                        : null;
                    groups[text] = bucket = new Bucket(key, keyAsString, new List<StoredDocument>());
                }
                if (bucket.Docs.Count == 0 || bucket.Docs[^1] != doc)
                    bucket.Docs.Add(doc);
            }
        }

        // Buckets come only from matched documents, so min_doc_count 0 yields no empty buckets
        // here; real Elasticsearch adds zero-count buckets for the field's other values in the
        // index.
        var ordered = Order(groups.Values.Where(g => g.Docs.Count >= minDocCount).ToList(), terms["order"]);
        var kept = ordered.Take(size).ToList();
        var buckets = new JsonArray();
        foreach (var bucket in kept)
        {
            var item = new JsonObject { ["key"] = bucket.Key.DeepClone() };
            if (bucket.KeyAsString != null)
                item["key_as_string"] = bucket.KeyAsString;
            item["doc_count"] = bucket.Docs.Count;
            if (subAggs is JsonObject sub)
                foreach (var (name, value) in Aggregate(sub, bucket.Docs, typedKeys))
                    item[name] = value?.DeepClone();
            buckets.Add(item);
        }

        var numeric = kept.Count > 0 && kept.All(b => b.Key.GetValueKind() == JsonValueKind.Number);
        var type = !numeric ? "sterms" : kept.All(b => long.TryParse(b.Key.ToJsonString(), out _)) ? "lterms" : "dterms";
        return (type, new JsonObject
        {
            ["doc_count_error_upper_bound"] = 0,
            ["sum_other_doc_count"] = ordered.Skip(size).Sum(b => b.Docs.Count),
            ["buckets"] = buckets
        });
    }

    /// <summary>Default order: doc_count desc, then key asc; "order" may name _count or _key.</summary>
    private static List<Bucket> Order(List<Bucket> buckets, JsonNode order)
    {
        static int ByKey(Bucket a, Bucket b) =>
            QueryEvaluator.Compare(QueryEvaluator.NodeText(a.Key), QueryEvaluator.NodeText(b.Key));
        var rules = new List<Comparison<Bucket>>();
        var items = order switch { null => new List<JsonNode>(), JsonArray array => array.ToList(), _ => new List<JsonNode> { order } };
        foreach (var item in items)
        {
            foreach (var (by, dir) in item.AsObject())
            {
                var desc = QueryEvaluator.NodeText(dir) == "desc";
                // Ordering by a sub-aggregation's name throws here, while real Elasticsearch
                // accepts it.
                rules.Add(by switch
                {
                    "_count" => (a, b) => desc ? b.Docs.Count.CompareTo(a.Docs.Count) : a.Docs.Count.CompareTo(b.Docs.Count),
                    "_key" or "_term" => (a, b) => desc ? ByKey(b, a) : ByKey(a, b),
                    _ => throw new QueryException("parsing_exception", $"[terms] order by [{by}] is not served by this stand-in")
                });
            }
        }
        if (rules.Count == 0)
            rules.Add((a, b) => b.Docs.Count.CompareTo(a.Docs.Count));
        rules.Add(ByKey);
        buckets.Sort((a, b) => rules.Select(r => r(a, b)).FirstOrDefault(c => c != 0));
        return buckets;
    }
}
