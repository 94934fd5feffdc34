// Unity motorunun stand-in'i: UnityWebRequest (yalnız doku indirme), HttpClient üzerinde.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success = 1, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient istemci = new();
        readonly string url;
        internal ImageResult resim;

        internal UnityWebRequest(string url) => this.url = url;
        public int timeout { get; set; }
        public Result result { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            _ = Gonder(op);
            return op;
        }
        // Döngüden bağımsız iş parçacığında biter; coroutine isDone'u her kare yoklar.
        async Task Gonder(UnityWebRequestAsyncOperation op)
        {
            using var cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(timeout * 1000);
            try
            {
                using var y = await istemci.GetAsync(url, cts.Token).ConfigureAwait(false);
                var b = await y.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                if (!y.IsSuccessStatusCode) result = Result.ProtocolError;
                else try { resim = ImageResult.FromMemory(b, ColorComponents.RedGreenBlueAlpha); result = Result.Success; }
                    catch (Exception) { result = Result.DataProcessingError; }
            }
            catch (Exception) { result = Result.ConnectionError; }
            op.bitti = true;
        }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new(uri);
    }

    // PNG/JPG StbImageSharp ile çözülür; doku döngü iş parçacığında, GetContent'te yapılır.
    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www) =>
            www.resim == null ? null : Texture2D.Ham(www.resim.Data, www.resim.Width, www.resim.Height);
    }
}
