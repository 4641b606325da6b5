// Stand-in for the game's server: HTTP on 127.0.0.1 only. Single request events on /api/v{N}/{path}
// (or /{path}), the /batch call, and replay files PUT and served back under /uploads/{file}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// A refused request: answered as {"error": message, "code": code, "statusMessage": message},
    /// which is what the client's failure path reads (ParseManager, AutoLogout, ErrorDisplay).
    /// </summary>
    public sealed class ApiError : Exception
    {
        public int Code { get; }
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>
    /// One request (single or batch): the account it acts on, which a log-in inside the batch sets
    /// for the entries after it.
    /// </summary>
    public sealed class Call
    {
        public Account Account;
        public string BaseUrl;
        public long Now;
    }

    public sealed class Server
    {
        private HttpListener _listener;
        private GameState _state;
        private readonly Dictionary<string, byte[]> _uploads = new Dictionary<string, byte[]>();

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>
        /// Default seed: seed.json beside this assembly.
        /// </summary>
        public static string DefaultSeedFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json"); }
        }

        /// <summary>
        /// A loopback port free right now (for tests that start the server in-process).
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start(int port, string seedFile = null)
        {
            Port = port;
            _state = new GameState(File.ReadAllText(seedFile ?? DefaultSeedFile));
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>
        /// Runs seed on the state (tests seeding what other players would have done).
        /// </summary>
        public void Seed(Action<GameState> seed)
        {
            lock (_state) seed(_state);
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private async Task Loop()
        {
            HttpListener listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                int status = 200;
                byte[] body = Handle(context.Request, ref status, out string contentType);
                response.StatusCode = status;
                response.ContentType = contentType;
                response.Headers["STATUS"] = status.ToString();
                response.Headers["TIMESTAMP"] = GameState.Timestamp().ToString();
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private byte[] Handle(HttpListenerRequest request, ref int status, out string contentType)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            byte[] raw;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                raw = memory.ToArray();
            }

            if (path.StartsWith("/uploads/"))
            {
                return Upload(request.HttpMethod, path.Substring("/uploads/".Length), raw, ref status, out contentType);
            }

            contentType = "application/json";
            JsonObject json;
            try
            {
                string text = Encoding.UTF8.GetString(raw).Trim();
                json = text.Length == 0 ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
            }
            catch (Exception)
            {
                json = null;
            }
            if (json == null)
            {
                status = 400;
                return Encoding.UTF8.GetBytes("{\"error\":\"bad json\",\"code\":400}");
            }

            JsonNode answer;
            lock (_state)
            {
                var call = new Call { BaseUrl = BaseUrl, Now = GameState.Timestamp() };
                call.Account = _state.AccountByToken(request.Headers["X_API_TOKEN"]);

                if (path.TrimEnd('/') == "/batch")
                {
                    var results = new JsonArray();
                    JsonArray requests = json["requests"] as JsonArray ?? new JsonArray();
                    foreach (JsonNode entry in requests)
                    {
                        JsonObject body = entry?["body"] as JsonObject ?? new JsonObject();
                        results.Add(Run(call, EventName(J.Str(entry?["path"])), body, true));
                    }
                    answer = results;
                }
                else
                {
                    answer = Run(call, EventName(path), json, false);
                }
            }
            return Encoding.UTF8.GetBytes(answer.ToJsonString());
        }

        /// <summary>
        /// "/api/v1/login", "api/v2/login/" and "/login" all name the event "login".
        /// </summary>
        private static string EventName(string path)
        {
            path = Regex.Replace(path ?? string.Empty, @"^/?api/v\d+/", string.Empty);
            return path.Trim('/');
        }

        private JsonNode Run(Call call, string name, JsonObject body, bool batched)
        {
            body.Remove("now");
            try
            {
                JsonObject success = _state.Dispatch(call, name, body);
                return batched ? new JsonObject { ["success"] = success } : success;
            }
            catch (ApiError e)
            {
                return new JsonObject { ["error"] = e.Message, ["code"] = e.Code, ["statusMessage"] = e.Message };
            }
        }

        private byte[] Upload(string method, string file, byte[] raw, ref int status, out string contentType)
        {
            contentType = "application/octet-stream";
            lock (_uploads)
            {
                if (method == "PUT" || method == "POST")
                {
                    _uploads[file] = raw;
                    return Array.Empty<byte>();
                }
                if (_uploads.TryGetValue(file, out byte[] bytes))
                {
                    return bytes;
                }
            }
            status = 404;
            return Array.Empty<byte>();
        }
    }
}
