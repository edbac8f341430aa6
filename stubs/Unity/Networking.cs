// Stand-in for UnityEngine.Networking: UnityWebRequest (Post with a form or a body, a raw upload,
// SendWebRequest, the error flags, the response) over HttpClient; hosts are mapped to this machine
// by NovelServer.Settings. The request runs on a worker thread and its operation is marked done on
// the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NovelServer;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] data;
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 20 seconds. A UnityWebRequest's timeout is 0 by
        /// default, which means no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        readonly string url;
        readonly string method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        string contentType;

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Post(string uri, string postData) { return PostForm(uri, Uri.EscapeDataString(postData)); }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = new StringBuilder();
            foreach (var field in formFields)
            {
                if (body.Length > 0) body.Append('&');
                body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
            }
            return PostForm(uri, body.ToString());
        }

        static UnityWebRequest PostForm(string uri, string body)
        {
            var request = new UnityWebRequest(uri, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
            request.contentType = "application/x-www-form-urlencoded";
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
            else headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Engine.BeginWork();
            Run().ContinueWith(_ => { Engine.Post(op.Complete); Engine.EndWork(); });
            return op;
        }

        async Task Run()
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), Settings.Map(new Uri(url)));
                foreach (var h in headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
                using (var response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    responseCode = (long)response.StatusCode;
                    if (downloadHandler != null) downloadHandler.data = bytes;
                    if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException?.Message ?? e.Message;
            }
        }

        /// <summary>
        /// This does nothing here. Unity's Dispose frees the request and, by default, its upload
        /// and download handlers.
        /// </summary>
        public void Dispose() { }
    }
}
