// Stand-in for the Unity engine: WWW, real HTTP with HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient();
        static readonly List<Task> s_inFlight = new List<Task>();

        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        // As in Unity, the player loop shows an answer from the frame after the request was made on.
        readonly int m_frame = World.s_frame;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();

        public string url { get; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        // POST when postData is given, else GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task task = Task.Run(() => Send(postData, headers));
            lock (s_inFlight) s_inFlight.Add(task);
            task.ContinueWith(t => { lock (s_inFlight) s_inFlight.Remove(t); });
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    m_bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    m_headers["STATUS"] = "HTTP/1.1 200 OK";
                    return;
                }
                using var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token);
                m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                var result = new Dictionary<string, string>();
                result["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var h in response.Headers.Concat(response.Content.Headers))
                    result[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                m_headers = result;
                if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            finally
            {
                m_done = true;
            }
        }

        public bool isDone => m_done && World.s_frame > m_frame;
        /// <summary>
        /// Progress jumps from 0 to 1 in this stub and never takes a value in between, unlike
        /// Unity, which reports fractional progress while the transfer runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public string error => isDone ? m_error : null;
        public byte[] bytes => isDone ? m_bytes : new byte[0];
        public string text => isDone ? Encoding.UTF8.GetString(m_bytes) : "";
        public Dictionary<string, string> responseHeaders => isDone ? m_headers : new Dictionary<string, string>();
        public override bool keepWaiting => !isDone;

        public void Dispose() => m_cancel.Cancel();

        internal static bool AnyInFlight { get { lock (s_inFlight) return s_inFlight.Count > 0; } }

        // Waits up to `milliseconds` of real time for a request to finish when some are in flight (a finished
        // one not yet removed must not end the wait at once, or game time runs ahead of the pending ones).
        internal static void WaitForIO(int milliseconds)
        {
            Task[] tasks;
            lock (s_inFlight) tasks = s_inFlight.Where(t => !t.IsCompleted).ToArray();
            if (tasks.Length > 0) Task.WaitAny(tasks, milliseconds);
        }
    }
}
