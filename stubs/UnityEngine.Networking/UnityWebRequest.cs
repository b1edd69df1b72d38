// Stand-in for Unity's engine (UnityEngine.Networking.UnityWebRequest): a plain HTTP GET, sent to this machine.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>Where every request goes, whatever host the URL names (a setting: this machine).</summary>
        public static string Address { get; set; } = "127.0.0.1";

        readonly string url;

        UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url);
        }

        public int timeout { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var target = new UriBuilder(url) { Host = Address };
            try
            {
                // A timeout of zero becomes five seconds here, where Unity treats zero as no
                // timeout; the request also blocks until answered, unlike Unity's asynchronous
                // send.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 5) })
                using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, target.Uri)))
                {
                    isHttpError = !response.IsSuccessStatusCode;
                    downloadHandler.text = response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            isDone = true;
        }

        public UnityWebRequest webRequest { get; }
    }
}
