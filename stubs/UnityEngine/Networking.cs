// Stand-in for Unity's web requests: real HTTP, finished on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, ProtocolError }
        static readonly HttpClient client = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new();
        readonly CancellationTokenSource cancel = new();
        Task<HttpResponseMessage> sending;
        byte[] received;
        Task<byte[]> reading;
        readonly string url, method;

        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string url) => new(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var header in headers)
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value)) message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            sending = client.SendAsync(message, cancel.Token);
            Host.requests.Add(this);
            return new UnityWebRequestAsyncOperation { finished = () => isDone };
        }

        /// <summary>
        /// Called by the frame loop; the request is done once the whole body has arrived.
        /// </summary>
        internal bool Poll()
        {
            if (isDone) return true;
            if (!sending.IsCompleted) return false;
            if (sending.IsCompletedSuccessfully && reading == null) reading = sending.Result.Content.ReadAsByteArrayAsync(cancel.Token);
            if (reading != null && !reading.IsCompleted) return false;
            if (reading is { IsCompletedSuccessfully: true })
            {
                received = reading.Result;
                responseCode = (long)sending.Result.StatusCode;
                downloadHandler?.Receive(received);
                Finish(responseCode < 400 ? Result.Success : Result.ProtocolError, responseCode < 400 ? null : "HTTP/1.1 " + responseCode);
            }
            else Finish(Result.ConnectionError, cancel.IsCancellationRequested ? "Request timeout" : "Cannot connect to destination host");
            return true;
        }

        void Finish(Result outcome, string message) { result = outcome; error = message; isDone = true; }

        public void Abort()
        {
            cancel.Cancel();
            if (!isDone) Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose() => cancel.Cancel();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; } = Array.Empty<byte>();
        public string text => System.Text.Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] body) => data = body;
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// The readable flag is ignored here, while in Unity it decides whether scripts can still
        /// read the texture's pixels.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Only a PNG body gives a texture here and a JPEG gives null, unlike Unity, which decodes
        /// both.
        /// </summary>
        internal override void Receive(byte[] body) { base.Receive(body); texture = Texture2D.FromPng(body); }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new(uri, "GET") { downloadHandler = new DownloadHandlerTexture(!nonReadable) };
    }
}
