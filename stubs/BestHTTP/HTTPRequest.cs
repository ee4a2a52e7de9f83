// Replacement for the BestHTTP client: an HTTP request over System.Net.Http, its callback delivered on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BestHTTP.Caching;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only Get and Post exist here; BestHTTP also offers Head, Put, Delete, Patch and other
    /// methods.
    /// </summary>
    public enum HTTPMethods { Get, Post }

    /// <summary>
    /// BestHTTP also has Initial and Aborted; here a request that was never sent keeps State 0,
    /// which no member names.
    /// </summary>
    public enum HTTPRequestStates { Queued = 1, Processing, Finished, Error, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        /// <summary>Proxy used by requests that set none of their own.</summary>
        public static HTTPProxy Proxy { get; set; }

        static readonly HttpClient _Client = CreateClient(null);

        internal static HttpClient CreateClient(HTTPProxy proxy)
        {
            // Cookies are neither kept nor sent here, whereas BestHTTP stores and resends them by
            // default.
            var handler = new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20), UseCookies = false };
            if (proxy != null)
                handler.Proxy = proxy.ToWebProxy();
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
        }

        internal static HttpClient ClientFor(HTTPProxy proxy)
        {
            return proxy == null ? _Client : CreateClient(proxy);
        }
    }

    public class HTTPRequest : IEnumerator, IDisposable
    {
        readonly List<KeyValuePair<string, string>> _Headers = new List<KeyValuePair<string, string>>();
        List<KeyValuePair<string, string>> _Fields = new List<KeyValuePair<string, string>>();
        volatile bool _Done;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public bool IsKeepAlive { get; private set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public object Tag { get; set; }
        public bool DisableCache { get; set; }
        public HTTPProxy Proxy { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, true, null) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) : this(uri, methodType, true, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            IsKeepAlive = isKeepAlive;
            Callback = callback;
        }

        public void AddHeader(string name, string value) { _Headers.Add(new KeyValuePair<string, string>(name, value)); }

        public bool RemoveHeader(string name) { return _Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) > 0; }

        public string GetFirstHeaderValue(string name)
        {
            foreach (var h in _Headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase))
                    return h.Value;
            return null;
        }

        /// <summary>A field of the urlencoded form body.</summary>
        public void AddField(string name, string value) { _Fields.Add(new KeyValuePair<string, string>(name, value)); }

        /// <summary>The form's fields, in order, become the urlencoded body.</summary>
        public void SetFields(WWWForm form) { _Fields = new List<KeyValuePair<string, string>>(form.Fields); }

        /// <summary>Drops the headers and form fields.</summary>
        public void Clear()
        {
            _Headers.Clear();
            _Fields.Clear();
        }

        public void Dispose()
        {
            Clear();
            Response = null;
        }

        /// <summary>Sends on a worker; the callback runs on the frame loop's thread.</summary>
        public HTTPRequest Send()
        {
            _Done = false;
            Response = null;
            Exception = null;
            State = HTTPRequestStates.Queued;
            var message = CreateMessage();
            Task.Run(() => Process(message));
            return this;
        }

        internal HttpRequestMessage CreateMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            message.Headers.ConnectionClose = !IsKeepAlive;
            if (MethodType != HTTPMethods.Get)
                message.Content = new FormUrlEncodedContent(_Fields);
            foreach (var h in _Headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            return message;
        }

        async Task Process(HttpRequestMessage message)
        {
            try
            {
                State = HTTPRequestStates.Processing;
                using (var res = await HTTPManager.ClientFor(Proxy ?? HTTPManager.Proxy).SendAsync(message))
                {
                    var data = await res.Content.ReadAsByteArrayAsync();
                    Response = new HTTPResponse((int)res.StatusCode, res.ReasonPhrase, data);
                }
                // BestHTTP caches by the response's caching headers and answers later requests
                // from its cache; here each 2xx GET body is stored unless DisableCache is set, and
                // Send never reads the cache.
                if (MethodType == HTTPMethods.Get && !DisableCache && Response.IsSuccess)
                    HTTPCacheService.Store(Uri, Response.Data);
                State = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e;
                State = e is OperationCanceledException ? HTTPRequestStates.TimedOut
                    : e.InnerException is TimeoutException || e.InnerException is OperationCanceledException ? HTTPRequestStates.ConnectionTimedOut
                    : HTTPRequestStates.Error;
            }
            Player.Post(() =>
            {
                try
                {
                    if (Callback != null)
                        Callback(this, Response);
                }
                finally { _Done = true; }
            });
        }

        // IEnumerator: a coroutine waits on the request until its callback has run.
        public object Current { get { return null; } }
        public bool MoveNext() { return !_Done; }
        public void Reset() { }
    }
}
