// Stand-in for Unity's UnityWebRequest: written from the game's callers, over real HTTP (HttpClient).
// responseCode is 0 when nothing answers, as in Unity.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }
    public class DownloadHandler : IDisposable
    {
        internal byte[] received = new byte[0];
        public byte[] data => received;
        /// <summary>
        /// text always decodes as UTF-8 in this stub; Unity's DownloadHandler takes the charset
        /// from the response's Content-Type header when it names one.
        /// </summary>
        public string text => Encoding.UTF8.GetString(received);
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage message;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; message = new HttpRequestMessage(new HttpMethod(method), url); }
        public string url { get; }
        public string method { get; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;

        public void SetRequestHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
            else message.Headers.TryAddWithoutValidation(name, value);
        }
        string contentType;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                    if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using var response = await client.SendAsync(message, cancel.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.received = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                responseCode = 0;
                error = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Only the request message is released here; Unity's Dispose by default also disposes the
        /// upload and download handlers.
        /// </summary>
        public void Dispose() => message.Dispose();
    }
}
