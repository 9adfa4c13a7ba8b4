// Stand-in for the MeldaRix API client, written from its callers: exceptions, logging, extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MeldaRix.Api.Client.Models;
using Newtonsoft.Json.Linq;

namespace MeldaRix.Api.Client.Exceptions
{
    public class ODataExceptionMessage
    {
        public string Message { get; set; }
    }

    public class ODataException : Exception
    {
        public ODataException(string message) : base(message) { }
        public HttpStatusCode Code { get; set; }
        public SafeEnum<ExceptionReason> ExceptionReason { get; set; }
        public ODataExceptionMessage ODataExceptionMessage { get; set; }
        public List<string> ErrorLog { get; set; } = new List<string>();

        public static ODataException FromResponse(HttpStatusCode status, string body)
        {
            JObject jo = null;
            try { jo = JObject.Parse(body); } catch (Exception) { }
            var text = (string)jo?["message"]?["value"] ?? body;
            return new ODataException(text)
            {
                Code = status,
                ExceptionReason = new SafeEnum<ExceptionReason> { Value = (string)jo?["code"] ?? status.ToString() },
                ODataExceptionMessage = new ODataExceptionMessage { Message = text },
                ErrorLog = jo?["errorLog"]?.ToObject<List<string>>() ?? new List<string>()
            };
        }
    }

    public class WebAuthenticationException : Exception
    {
        public WebAuthenticationException(string message, IEnumerable<string> schemes) : base(message)
        {
            WwwAuthenticateHeaders = schemes?.Select(s => new AuthenticationHeader(s, null)).ToList();
        }
        public WebAuthenticationException(string message, IEnumerable<AuthenticationHeader> headers) : base(message)
        {
            WwwAuthenticateHeaders = headers?.ToList();
        }
        public IEnumerable<AuthenticationHeader> WwwAuthenticateHeaders { get; }
        public Uri RequestUri { get; set; }
    }

    public class ZoneUnavailableException : Exception { }
    public class UploadException : Exception { }

    public class AsyncOperationScheduledException : Exception
    {
        public ODataFeed<AsyncOperation> ScheduledOperations { get; set; }
    }

    public class HashMismatchException : Exception
    {
        public HashMismatchException(UploadMethod method, string host, string localHash, string serverHash)
            : base($"Hash mismatch ({method}, {host}): local {localHash}, server {serverHash}") { }
    }
}

namespace MeldaRix.Api.Client
{
    public class AuthenticationHeader
    {
        public AuthenticationHeader(string scheme, string parameter) { Scheme = scheme; Parameter = parameter; }
        public string Scheme { get; }
        public string Parameter { get; }
    }

    public static class Timing
    {
        public static IDisposable Start(Logging.ILogger logger, string name) => new Scope(logger, name);

        private class Scope : IDisposable
        {
            private readonly Logging.ILogger logger;
            private readonly string name;
            private readonly System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            public Scope(Logging.ILogger logger, string name) { this.logger = logger; this.name = name; }
            public void Dispose() => logger?.Debug(name + " took " + sw.ElapsedMilliseconds + " ms");
        }
    }
}

namespace MeldaRix.Api.Client.Logging
{
    public enum LogLevel { Debug, Information }

    public interface ILogger
    {
        LogLevel LogLevel { get; set; }
        void Trace(string message);
        void Debug(string message);
        void Info(string message); void Info(Exception exception, string message = null);
        void Warn(string message); void Warn(Exception exception, string message = null);
        void Error(string message); void Error(Exception exception, string message = null);
    }

    public interface IStopwatch
    {
        void Start(); void Stop(); void Reset(); void Restart();
        long ElapsedMilliseconds { get; }
    }

    public class Stopwatch : IStopwatch
    {
        private readonly System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        public static IStopwatch StartNew() { var s = StopwatchFactory.GetStopwatch(); s.Start(); return s; }
        public void Start() => sw.Start();
        public void Stop() => sw.Stop();
        public void Reset() => sw.Reset();
        public void Restart() => sw.Restart();
        public long ElapsedMilliseconds => sw.ElapsedMilliseconds;
    }

    public static class StopwatchFactory
    {
        private static Func<IStopwatch> create = () => new Stopwatch();
        public static void RegisterStopwatch<T>() where T : IStopwatch, new() => create = () => new T();
        public static IStopwatch GetStopwatch() => create();
    }
}

namespace MeldaRix.Api.Client.Extensions
{
    public static class ODataObjectExtensions
    {
        public static Uri GetObjectUri(this ODataObject o, bool asRootFolder = false) => o.url;
        public static bool IsDistributionGroup(this Principal p) => p?.Id != null && p.Id.StartsWith("g");
    }
}
