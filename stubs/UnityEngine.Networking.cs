// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP through .NET's HttpClient,
// which honours the http_proxy setting, and file:// URLs read from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A coroutine that yields it resumes once the request has finished.</summary>
    public class AsyncOperation : CustomYieldInstruction
    {
        internal Task task;
        public override bool keepWaiting { get { return !task.IsCompleted; } }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            // Yields an empty clip named after the file without decoding any audio; Unity decodes
            // the downloaded bytes into playable samples.
            return new AudioClip { name = Path.GetFileName(new Uri(www.url).LocalPath) };
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            // The audio type is ignored here; Unity uses it to pick the decoder.
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip() };
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        public string url;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Task.Run(Fetch) };
        }

        public AsyncOperation Send() { return SendWebRequest(); }

        private async Task Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    downloadHandler.data = await File.ReadAllBytesAsync(uri.LocalPath);
                    return;
                }
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    isHttpError = !response.IsSuccessStatusCode;
                    if (isHttpError)
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is TaskCanceledException)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        public void Dispose() { }
    }
}
