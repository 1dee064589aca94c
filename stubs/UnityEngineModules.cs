// Stand-in for Unity's modules the game uses: UnityEngine.UI, .Events, .EventSystems and .Networking (real HTTP).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 10 seconds, unlike Unity's UnityWebRequest, which has
        /// no timeout unless one is set.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string url;
        private Task<HttpResponseMessage> request;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);
        /// <summary>
        /// Spaces become %20 here, while Unity's EscapeURL writes them as +.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            request = Task.Run(() => http.GetAsync(url));
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
            if (request != null && request.IsCompletedSuccessfully) request.Result.Dispose();
        }

        internal bool Poll()
        {
            if (!request.IsCompleted) return false;
            if (responseCode != 0 || isNetworkError) return true;
            if (request.IsCompletedSuccessfully)
            {
                responseCode = (long)request.Result.StatusCode;
                downloadHandler.text = request.Result.Content.ReadAsStringAsync().Result;
                if (isHttpError) error = "HTTP/1.1 " + responseCode;
            }
            else
            {
                isNetworkError = true;
                error = request.Exception?.GetBaseException().Message ?? "Request timeout";
            }
            return true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest www;
        internal UnityWebRequestAsyncOperation(UnityWebRequest www) => this.www = www;
        public override bool isDone => www.Poll();
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
