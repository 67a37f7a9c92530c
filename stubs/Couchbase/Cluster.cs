// Stand-in for the Couchbase .NET SDK 3 (not served here): key/value access to an in-process store, no server.
using System.Collections.Concurrent;
using Couchbase.Core.Exceptions.KeyValue;
using Couchbase.KeyValue;
using Newtonsoft.Json;

namespace Couchbase
{
    public interface ICluster
    {
        ValueTask<IBucket> BucketAsync(string name);
    }

    public interface IBucket
    {
        ValueTask<IScope> ScopeAsync(string scopeName);
    }

    public class Cluster : ICluster
    {
        // Documents as JSON, keyed by "host/bucket/scope/collection/id"; they live as long as the process.
        private static readonly ConcurrentDictionary<string, string> Documents = new();

        private readonly string _host;

        private Cluster(string host)
        {
            _host = host;
        }

        /// <summary>
        /// Username and password are ignored and no server is contacted, unlike the SDK, which
        /// bootstraps and authenticates against the cluster; every Cluster connected to the same
        /// host shares one process-wide store.
        /// </summary>
        public static Task<ICluster> ConnectAsync(string connectionString, string username, string password)
        {
            var uri = new Uri(connectionString);
            if (uri.Scheme is not ("couchbase" or "couchbases"))
                throw new ArgumentException("Not a couchbase:// connection string: " + connectionString);
            return Task.FromResult<ICluster>(new Cluster(uri.Host));
        }

        public ValueTask<IBucket> BucketAsync(string name) => ValueTask.FromResult<IBucket>(new Store(_host + "/" + name));

        private sealed class Store : IBucket, IScope, ICouchbaseCollection
        {
            private readonly string _path;

            public Store(string path)
            {
                _path = path;
            }

            public ValueTask<IScope> ScopeAsync(string scopeName) => ValueTask.FromResult<IScope>(new Store(_path + "/" + scopeName));

            public ValueTask<ICouchbaseCollection> CollectionAsync(string collectionName) =>
                ValueTask.FromResult<ICouchbaseCollection>(new Store(_path + "/" + collectionName));

            public Task<IGetResult> GetAsync(string id) =>
                Documents.TryGetValue(_path + "/" + id, out var json)
                    ? Task.FromResult<IGetResult>(new GetResult(json))
                    : throw new DocumentNotFoundException("Document not found: " + id);

            /// <summary>
            /// Returns no mutation result, where the SDK's upsert yields one carrying the
            /// document's CAS.
            /// </summary>
            public Task UpsertAsync<T>(string id, T content)
            {
                Documents[_path + "/" + id] = JsonConvert.SerializeObject(content);
                return Task.CompletedTask;
            }
        }

        private sealed class GetResult : IGetResult
        {
            private readonly string _json;

            public GetResult(string json)
            {
                _json = json;
            }

            public T ContentAs<T>() => JsonConvert.DeserializeObject<T>(_json);
        }
    }
}

namespace Couchbase.KeyValue
{
    public interface IScope
    {
        ValueTask<ICouchbaseCollection> CollectionAsync(string collectionName);
    }

    public interface ICouchbaseCollection
    {
        Task<IGetResult> GetAsync(string id);

        Task UpsertAsync<T>(string id, T content);
    }

    public interface IGetResult
    {
        T ContentAs<T>();
    }
}

namespace Couchbase.Core.Exceptions.KeyValue
{
    public class DocumentNotFoundException : Exception
    {
        public DocumentNotFoundException(string message) : base(message)
        {
        }
    }
}
