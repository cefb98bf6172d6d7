// Stand-in for an Elasticsearch server: the in-memory store of JSON documents, per index.
using System.Text.Json;

namespace ElasticSearchStub;

/// <summary>One stored document: its id, its source and its write counters.</summary>
public sealed class StoredDocument
{
    public string Id { get; init; }
    public JsonElement Source { get; init; }
    public long Version { get; init; }
    public long SeqNo { get; init; }
}

/// <summary>Indices by name, each holding its documents by id. Every member is thread-safe.</summary>
public sealed class DocumentStore
{
    private sealed class Index
    {
        public readonly Dictionary<string, StoredDocument> Documents = new(StringComparer.Ordinal);
        public long NextSeqNo;
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Index> _indices = new(StringComparer.Ordinal);

    public bool Exists(string index)
    {
        lock (_lock) return _indices.ContainsKey(index);
    }

    /// <summary>Creates the index; false when it already exists.</summary>
    public bool Create(string index)
    {
        lock (_lock) return _indices.TryAdd(index, new Index());
    }

    /// <summary>Deletes the index; false when it did not exist.</summary>
    public bool Delete(string index)
    {
        lock (_lock) return _indices.Remove(index);
    }

    /// <summary>Indexes (or replaces) a document, creating the index when missing; created tells which.</summary>
    public StoredDocument Put(string index, string id, JsonElement source, out bool created)
    {
        lock (_lock)
        {
            if (!_indices.TryGetValue(index, out var idx))
                _indices[index] = idx = new Index();
            created = !idx.Documents.TryGetValue(id, out var old);
            var doc = new StoredDocument
            {
                Id = id,
                Source = source.Clone(),
                Version = (old?.Version ?? 0) + 1,
                SeqNo = idx.NextSeqNo++
            };
            idx.Documents[id] = doc;
            return doc;
        }
    }

    public StoredDocument Get(string index, string id)
    {
        lock (_lock)
            return _indices.TryGetValue(index, out var idx) && idx.Documents.TryGetValue(id, out var doc) ? doc : null;
    }

    /// <summary>Removes a document and returns it, or null when there was none.</summary>
    public StoredDocument Remove(string index, string id)
    {
        lock (_lock)
        {
            if (!_indices.TryGetValue(index, out var idx) || !idx.Documents.Remove(id, out var doc))
                return null;
            idx.NextSeqNo++;
            return doc;
        }
    }

    /// <summary>The documents of an index in write order; empty when the index is missing.</summary>
    public List<StoredDocument> Snapshot(string index)
    {
        lock (_lock)
            return _indices.TryGetValue(index, out var idx)
                ? idx.Documents.Values.OrderBy(d => d.SeqNo).ToList()
                : new List<StoredDocument>();
    }
}
