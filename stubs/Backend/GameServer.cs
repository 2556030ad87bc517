// Stands in for the game's server: an HttpListener on 127.0.0.1 that answers each POST the game makes from in-memory state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The game server stand-in: listens on 127.0.0.1 at the given port and answers one request at a
    /// time; paths match case-insensitively, an unknown path answers 404 and an unknown Token 401.
    /// </summary>
    public sealed partial class GameServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<UserState, JObject, object>> routes = new Dictionary<string, Func<UserState, JObject, object>>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        /// <summary>
        /// Gets one line per request (path, status, user) when set.
        /// </summary>
        public Action<string> Log { get; set; }

        public GameServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            AddRoutes();
        }

        /// <summary>
        /// The port of Endpoint in Resources/JSON/AppSettings.json beside the program.
        /// </summary>
        public static int PortFromSettings()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "JSON", "AppSettings.json");
            return new Uri((string)JObject.Parse(File.ReadAllText(path))["Endpoint"]).Port;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            if (thread != null)
            {
                thread.Join();
            }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            UserState user = null;
            Reply reply;
            try
            {
                Func<UserState, JObject, object> route;
                string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject body = !routes.TryGetValue(path, out route) || text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
                if (route == null)
                {
                    reply = Fail(404, "unknown path");
                }
                else if (!path.StartsWith("User/Authenticate", StringComparison.OrdinalIgnoreCase) && !tokens.TryGetValue((string)body["Token"] ?? "", out user))
                {
                    reply = Fail(401, "unknown token");
                }
                else
                {
                    object result = route(user, body);
                    reply = result as Reply ?? new Reply { Status = 200, Body = result };
                    if (user == null)
                    {
                        byUniqueId.TryGetValue((string)body["UniqueId"] ?? "", out user);
                    }
                }
            }
            catch (Exception e)
            {
                reply = Fail(500, e.Message);
            }
            if (Log != null)
            {
                Log(path + " " + reply.Status + (user != null ? " user " + user.UserId : ""));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply.Body));
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Reply Fail(int status, string message)
        {
            return new Reply { Status = status, Body = new { Message = message } };
        }

        /// <summary>
        /// A status and its JSON body.
        /// </summary>
        private sealed class Reply
        {
            public int Status;
            public object Body;
        }
    }

    /// <summary>
    /// Runs the stand-in on the port of Endpoint until Ctrl-C or the end of stdin.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (GameServer server = new GameServer(GameServer.PortFromSettings()) { Log = Console.WriteLine })
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                server.Start();
                Console.WriteLine("Game server stand-in on port " + GameServer.PortFromSettings());
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
                done.Wait();
            }
        }
    }
}
