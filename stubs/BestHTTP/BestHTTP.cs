// Stand-in for BestHTTP's HTTPRequest: a GET through HttpClient, awaited by the caller; hosts are
// mapped to this machine by NovelServer.Settings. State is Finished once any response arrived,
// Error when the request failed (Exception then holds why).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NovelServer;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPRequestStates { Initial, Processing, Finished, Error }

    public class HTTPResponse
    {
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest : IDisposable
    {
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        readonly Uri uri;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri) { this.uri = uri; }

        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public Task Send()
        {
            State = HTTPRequestStates.Processing;
            Engine.BeginWork();
            var done = new TaskCompletionSource<bool>();
            // The caller's continuation is queued on the frame loop before the host is told the work is back.
            Run().ContinueWith(_ => { done.SetResult(true); Engine.EndWork(); });
            return done.Task;
        }

        async Task Run()
        {
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, Settings.Map(uri));
                foreach (var h in headers)
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Response = new HTTPResponse { DataAsText = text };
                    State = HTTPRequestStates.Finished;
                }
            }
            catch (Exception e)
            {
                Exception = e;
                State = HTTPRequestStates.Error;
            }
        }

        public void Dispose() { }
    }
}
