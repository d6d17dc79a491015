// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityEngine.WWWForm (engine stand-in): Post sends a real
// form-urlencoded HTTP POST with HttpClient. The environment variable URL_REWRITE="FROM=TO" replaces the prefix FROM of a
// request URL with TO (so a local server can stand in for a remote one).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        public override bool isDone => task == null || task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly List<KeyValuePair<string, string>> form;
        private UnityWebRequestAsyncOperation operation;

        private readonly string url;

        private UnityWebRequest(string url, List<KeyValuePair<string, string>> form)
        {
            this.url = Rewrite(url);
            this.form = form;
        }

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, new List<KeyValuePair<string, string>>(formData.fields));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call hands back the same operation here; Unity throws an
            // InvalidOperationException once a request has been sent.
            if (operation == null)
            {
                operation = new UnityWebRequestAsyncOperation { task = Send() };
            }
            return operation;
        }

        private async Task Send()
        {
            try
            {
                using (var content = new FormUrlEncodedContent(form))
                using (HttpResponseMessage response = await client.PostAsync(url, content, cancel.Token).ConfigureAwait(false))
                {
                    // These writes happen on a thread-pool continuation, because of
                    // ConfigureAwait(false), so responseCode and error hold their final values
                    // only once isDone is true.
                    responseCode = (long)response.StatusCode;
                    if (responseCode >= 400)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        // Aborts a request still under way.
        public void Dispose()
        {
            cancel.Cancel();
        }

        private static string Rewrite(string url)
        {
            string setting = Environment.GetEnvironmentVariable("URL_REWRITE");
            int eq = setting == null ? -1 : setting.IndexOf('=');
            if (eq > 0 && url != null && url.StartsWith(setting.Substring(0, eq), StringComparison.Ordinal))
            {
                return setting.Substring(eq + 1) + url.Substring(eq);
            }
            return url;
        }
    }
}
