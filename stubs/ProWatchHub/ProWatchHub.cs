// Stand-in for the access-control system's event hub (a SignalR 2 hub, "PWEventService") and its REST list of logical
// devices, that 104's HubEventClient and ProWatchApiClient talk to: an HttpListener on 127.0.0.1 speaking the SignalR 2
// protocol's server-sent events transport (negotiate, connect, start, send, abort) for the one hub method the client
// calls ("subscribe", checked against the known user names) and the two client events it raises (onProwatchEvent,
// onProwatchAlarm) to the subscribed connections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProWatchHubStandIn
{
    public sealed class ProWatchHub : IDisposable
    {
        private sealed class Connection
        {
            public Stream Stream;
            public bool Subscribed;
            public int MessageId;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _users;
        private readonly Dictionary<string, Connection> _connections = new Dictionary<string, Connection>();
        private readonly object _lock = new object();

        public ProWatchHub(params string[] users)
        {
            _users = new HashSet<string>(users, StringComparer.OrdinalIgnoreCase);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            _listener.BeginGetContext(Accepted, null);
        }

        public int Port { get; }

        /// <summary>The logical devices the REST list gives (JSON objects as the system writes them).</summary>
        public List<JObject> LogicalDevices { get; } = new List<JObject>();

        /// <summary>Waits until a connection has subscribed (true) or the time is up.</summary>
        public bool WaitForSubscriber(int milliseconds)
        {
            lock (_lock)
            {
                var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
                while (!HasSubscriber())
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_lock, left))
                        return HasSubscriber();
                }
                return true;
            }
        }

        /// <summary>Raises an event (or an alarm) of the system on every subscribed connection.</summary>
        public void Raise(JObject pwEvent, bool alarm)
        {
            lock (_lock)
                foreach (var connection in _connections.Values)
                    if (connection.Subscribed)
                        Write(connection, new JObject
                        {
                            ["C"] = "d-" + ++connection.MessageId,
                            ["M"] = new JArray(new JObject
                            {
                                ["H"] = "PWEventService", ["M"] = alarm ? "onProwatchAlarm" : "onProwatchEvent", ["A"] = new JArray(pwEvent)
                            })
                        });
        }

        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var connection in _connections.Values)
                    connection.Stream?.Close();
                _connections.Clear();
            }
            _listener.Close();
        }

        private bool HasSubscriber()
        {
            foreach (var connection in _connections.Values)
                if (connection.Subscribed && connection.Stream != null)
                    return true;
            return false;
        }

        private void Accepted(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(Accepted, null);
            }
            catch (Exception)
            {
                return; // closed
            }
            try
            {
                Handle(context);
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var action = path.Substring(path.LastIndexOf('/') + 1);
            var token = request.QueryString["connectionToken"];
            if (path.EndsWith("/pwapi/logdevs"))
            {
                var header = request.Headers["Authorization"];
                var user = header == null ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':')[0];
                if (!_users.Contains(user))
                    Reply(context, 401, "Not a valid Pro-Watch user", "Not a valid Pro-Watch user");
                else
                    lock (_lock)
                        Reply(context, 200, new JArray(LogicalDevices).ToString());
                return;
            }
            switch (action)
            {
                case "negotiate":
                    var id = Guid.NewGuid().ToString();
                    lock (_lock)
                        _connections[id] = new Connection();
                    Reply(context, 200, new JObject
                    {
                        ["Url"] = path.Substring(0, path.Length - action.Length - 1), ["ConnectionToken"] = id, ["ConnectionId"] = id,
                        ["KeepAliveTimeout"] = null, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = request.QueryString["clientProtocol"], ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                    }.ToString());
                    return;
                case "connect":
                case "reconnect":
                    Connection connection;
                    lock (_lock)
                        if (request.QueryString["transport"] != "serverSentEvents" || token == null || !_connections.TryGetValue(token, out connection))
                        {
                            Reply(context, 400, "transport not served");
                            return;
                        }
                    context.Response.ContentType = "text/event-stream";
                    context.Response.SendChunked = true;
                    lock (_lock)
                    {
                        connection.Stream = context.Response.OutputStream;
                        WriteData(connection, "initialized");
                        Write(connection, new JObject { ["C"] = "d-0", ["S"] = 1, ["M"] = new JArray() });
                        Monitor.PulseAll(_lock);
                    }
                    return;
                case "start":
                    Reply(context, 200, "{\"Response\":\"started\"}");
                    return;
                case "send":
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    Reply(context, 200, Invoke(token, JObject.Parse(HttpUtility.ParseQueryString(body)["data"])).ToString(Formatting.None));
                    return;
                case "abort":
                    lock (_lock)
                        if (token != null && _connections.TryGetValue(token, out var aborted))
                        {
                            _connections.Remove(token);
                            aborted.Stream?.Close();
                        }
                    Reply(context, 200, "");
                    return;
                default:
                    Reply(context, 404, "");
                    return;
            }
        }

        /// <summary>Runs a hub method the client calls: only "subscribe" stands.</summary>
        private JObject Invoke(string token, JObject call)
        {
            var result = new JObject { ["I"] = call["I"] };
            if (!string.Equals((string)call["M"], "subscribe", StringComparison.OrdinalIgnoreCase))
            {
                result["E"] = "'" + call["M"] + "' method could not be resolved.";
                return result;
            }
            var user = (string)call["S"]?["userName"];
            var known = user != null && _users.Contains(user);
            lock (_lock)
            {
                if (known && token != null && _connections.TryGetValue(token, out var connection))
                    connection.Subscribed = true;
                Monitor.PulseAll(_lock);
            }
            result["R"] = new JObject
            {
                ["TransStatus"] = known ? 0 : 1,
                ["TransStatusText"] = known ? "Subscribed" : $"User {user} is not allowed on workstation {call["S"]?["wrkstName"]}",
                ["TransNumber"] = 0
            };
            return result;
        }

        private static void Write(Connection connection, JObject message) => WriteData(connection, message.ToString(Formatting.None));

        private static void WriteData(Connection connection, string data)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
                connection.Stream.Write(bytes, 0, bytes.Length);
                connection.Stream.Flush();
            }
            catch (Exception)
            {
                connection.Stream = null; // the client went away
            }
        }

        // The system tells a refusal in the reply's reason phrase too, which the client's error message carries.
        private static void Reply(HttpListenerContext context, int status, string text, string reason = null)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            if (reason != null)
                context.Response.StatusDescription = reason;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
