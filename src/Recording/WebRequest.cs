using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace PMod.Recording
{
    /// <summary>
    /// HTTP GET as a coroutine: the request runs in the background and the callback gets the body
    /// on the main thread, or null for a bad URL, a failed request or a non-success status.
    /// </summary>
    public static class WebRequest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static IEnumerator GetText(string url, Action<string> onComplete)
        {
            Task<string> request;
            try
            {
                request = client.GetStringAsync(url);
            }
            catch (Exception)
            {
                request = null;
            }

            while (request != null && !request.IsCompleted)
            {
                yield return null;
            }

            bool succeeded = request != null && request.Status == TaskStatus.RanToCompletion;
            onComplete(succeeded ? request.Result : null);
        }
    }
}
