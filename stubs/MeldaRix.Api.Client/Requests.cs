// Stand-in for the MeldaRix API client, written from its callers: the query layer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Requests.Filters;

namespace MeldaRix.Api.Client.Requests
{
    public interface IQuery
    {
        Task ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken));
        IQuery WithBaseUri(Uri uri);
        IQuery QueryString(string key, object value);
    }

    public interface IQuery<T>
    {
        Task<T> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken));
        T Execute();
        IQuery<T> Expand(string expand);
        IQuery<T> Select(string select);
        IQuery<T> Select(IEnumerable<string> select);
        IQuery<T> Filter(IFilter filter);
        IQuery<T> Top(int top);
        IQuery<T> Skip(int skip);
        IQuery<T> OrderBy(string orderBy);
        IQuery<T> WithBaseUri(Uri uri);
        IQuery<T> QueryString(string key, object value);
        IQuery<T> WithMetadata(QueryMetadata metadata);
        IQuery<TNew> Expect<TNew>() where TNew : class;
    }

    public interface IStreamQuery : IQuery<Stream> { }

    public interface IReadOnlyQuery
    {
        object Body { get; }
        string HttpMethod { get; }
        ODataParameterCollection GetIds();
        ODataAction GetAction();
        ODataParameterCollection GetQueryString();
    }

    public interface IReadOnlyODataQuery : IReadOnlyQuery
    {
        IEnumerable<string> GetExpandProperties();
    }

    public class QueryMetadata { public bool IsExpectedToThrow { get; set; } }

    public class ODataParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public override string ToString() => Value;
    }

    public class ODataParameterCollection : List<ODataParameter>
    {
        public override string ToString() => string.Join(",", this.Select(p => p.Value));
    }

    public class ODataAction
    {
        public string ActionName { get; set; }
        public string ActionId { get; set; }
        public ODataAction SubAction { get; set; }
    }

    public class QueryBase : IReadOnlyODataQuery
    {
        public QueryBase(IMeldaRixClient client) { Client = client; }
        public IMeldaRixClient Client { get; }
        public QueryMetadata Metadata { get; set; }
        public object Body { get; set; }
        public string HttpMethod { get; set; } = "GET";
        protected string entity;
        protected Uri baseUri;
        protected ODataAction action;
        protected readonly ODataParameterCollection ids = new ODataParameterCollection();
        protected readonly ODataParameterCollection queryString = new ODataParameterCollection();
        protected readonly List<string> expand = new List<string>(), select = new List<string>();
        protected string filter, orderBy;
        protected int? top, skip;
        public string GetEntity() => entity;
        public Uri GetBaseUri() => baseUri;
        public ODataAction GetAction() => action;
        public ODataParameterCollection GetIds() => ids;
        public ODataParameterCollection GetQueryString() => queryString;
        public IEnumerable<string> GetExpandProperties() => expand;

        internal Q CopyTo<Q>(Q q) where Q : QueryBase
        {
            q.Metadata = Metadata; q.Body = Body; q.HttpMethod = HttpMethod; q.entity = entity; q.baseUri = baseUri; q.action = action;
            q.ids.AddRange(ids); q.queryString.AddRange(queryString); q.expand.AddRange(expand); q.select.AddRange(select);
            q.filter = filter; q.orderBy = orderBy; q.top = top; q.skip = skip;
            return q;
        }

        internal IEnumerable<KeyValuePair<string, string>> GetOptions()
        {
            if (expand.Count > 0) yield return new KeyValuePair<string, string>("$expand", string.Join(",", expand));
            if (select.Count > 0) yield return new KeyValuePair<string, string>("$select", string.Join(",", select));
            if (filter != null) yield return new KeyValuePair<string, string>("$filter", filter);
            if (top != null) yield return new KeyValuePair<string, string>("$top", top.ToString());
            if (skip != null) yield return new KeyValuePair<string, string>("$skip", skip.ToString());
            if (orderBy != null) yield return new KeyValuePair<string, string>("$orderby", orderBy);
            foreach (var p in queryString) yield return new KeyValuePair<string, string>(p.Key, p.Value);
        }
    }

    public class Query<T> : QueryBase, IQuery<T>, IQuery where T : class
    {
        public Query(IMeldaRixClient client) : base(client) { }

        public Query<T> From(string e) { entity = e; return this; }
        public Query<T> Ids(object id) { if (id != null) ids.Add(new ODataParameter { Value = id.ToString() }); return this; }
        public Query<T> Uri(Uri uri) => Ids(uri);
        public Query<T> Action(string name, object actionId = null) { action = new ODataAction { ActionName = name, ActionId = actionId?.ToString() }; return this; }
        public Query<T> SubAction(string name) { action.SubAction = new ODataAction { ActionName = name }; return this; }
        public Query<T> Method(string method, object body = null) { HttpMethod = method; Body = body; return this; }

        public virtual Task<T> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken)) => Client.ExecuteAsync<T>(this, cancellationToken);
        public T Execute() => Task.Run(() => ExecuteAsync()).GetAwaiter().GetResult();
        Task IQuery.ExecuteAsync(CancellationToken token) => Client.ExecuteAsync((IQuery)this, token);
        IQuery IQuery.WithBaseUri(Uri uri) => (IQuery)WithBaseUri(uri);
        IQuery IQuery.QueryString(string key, object value) => (IQuery)QueryString(key, value);

        public IQuery<T> Expand(string e) { expand.AddRange(e.Split(',')); return this; }
        public IQuery<T> Select(string s) { select.AddRange(s.Split(',')); return this; }
        public IQuery<T> Select(IEnumerable<string> s) { select.AddRange(s); return this; }
        public IQuery<T> Filter(IFilter f) { filter = f.ToString(); return this; }
        public IQuery<T> Top(int n) { top = n; return this; }
        public IQuery<T> Skip(int n) { skip = n; return this; }
        public IQuery<T> OrderBy(string o) { orderBy = o; return this; }
        public IQuery<T> WithBaseUri(Uri uri) { baseUri = uri; return this; }
        public IQuery<T> QueryString(string key, object value)
        {
            queryString.Add(new ODataParameter { Key = key, Value = value is bool b ? (b ? "true" : "false") : value?.ToString() });
            return this;
        }
        public IQuery<T> WithMetadata(QueryMetadata m) { Metadata = m; return this; }
        public IQuery<TNew> Expect<TNew>() where TNew : class => CopyTo(new Query<TNew>(Client));
    }

    public class StreamQuery : Query<Stream>, IStreamQuery
    {
        public StreamQuery(IMeldaRixClient client) : base(client) { }
        public override Task<Stream> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken)) => Client.ExecuteAsync((IStreamQuery)this, cancellationToken);
    }

    public class ApiRequest
    {
        public QueryBase QueryBase { get; set; }
        public string HttpMethod { get; set; }

        public static ApiRequest FromQuery(QueryBase query, string requestId = null) =>
            query == null ? null : new ApiRequest { QueryBase = query, HttpMethod = query.HttpMethod };

        public Uri GetComposedUri()
        {
            var q = QueryBase;
            var first = q.GetIds().FirstOrDefault()?.Value;
            string s;
            if (first != null && System.Uri.TryCreate(first, UriKind.Absolute, out var abs) && abs.Scheme.StartsWith("http"))
                s = abs.GetLeftPart(UriPartial.Path).TrimEnd('/');
            else
                s = (q.GetBaseUri() ?? q.Client.BaseUri).ToString().TrimEnd('/') + "/" + q.GetEntity()
                    + (q.GetIds().Count > 0 ? "(" + q.GetIds() + ")" : "");
            for (var a = q.GetAction(); a != null; a = a.SubAction)
                s += "/" + a.ActionName + (a.ActionId != null ? "(" + a.ActionId + ")" : "");
            var opts = q.GetOptions().Where(p => p.Value != null)
                .Select(p => Escape(p.Key) + "=" + Escape(p.Value)).ToList();
            return new Uri(opts.Count > 0 ? s + "?" + string.Join("&", opts) : s);
        }

        private static string Escape(string s) => System.Uri.EscapeDataString(s);
    }
}

namespace MeldaRix.Api.Client.Requests.Filters
{
    public interface IFilter { }

    public class TypeFilter<T> : IFilter
    {
        public override string ToString() => "isof('" + typeof(T).FullName + "')";
    }
}
