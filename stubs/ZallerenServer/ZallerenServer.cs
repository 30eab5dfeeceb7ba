// Stand-in for the access-control server that 029's plug-in talks to: its REST token endpoint
// (/api/v1/authorization/tokens, password grant) and its SignalR 2 hub ("eventHubLocal", reached with the token in the
// query), an HttpListener on 127.0.0.1 speaking the SignalR 2 server-sent events transport (negotiate, connect, start,
// send, abort) for the one hub method the client calls (subscribeToLiveEvents) and the client event it raises
// (liveEvents) to the subscribed connections; and the door tree (/api/v1/doorgroups...) and the open-door command
// (/api/v1/commands/door/open) for a bearer token it issued.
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

namespace ZallerenServerStandIn
{
    public sealed class ZallerenServer : IDisposable
    {
        private sealed class Connection
        {
            public Stream Stream;
            public bool Subscribed;
            public int MessageId;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, Connection> _connections = new Dictionary<string, Connection>();
        private readonly object _lock = new object();

        public ZallerenServer(string user, string password)
        {
            _user = user;
            _password = password;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            _listener.BeginGetContext(Accepted, null);
        }

        /// <summary>The one port both the REST API and the hub answer on.</summary>
        public int Port { get; }

        /// <summary>The doors outside any group, the door groups and each group's doors ({"id", "name"} objects).</summary>
        public List<JObject> RootDoors { get; } = new List<JObject>();
        public List<JObject> DoorGroups { get; } = new List<JObject>();
        public Dictionary<int, List<JObject>> GroupDoors { get; } = new Dictionary<int, List<JObject>>();

        /// <summary>The ids of the doors the open-door command was sent for, in order.</summary>
        public System.Collections.Concurrent.BlockingCollection<int> OpenedDoors { get; } = new System.Collections.Concurrent.BlockingCollection<int>();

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

        /// <summary>Sends a batch of live events (JSON objects as the system writes them) to every subscribed connection.</summary>
        public void Raise(params JObject[] liveEvents)
        {
            var arguments = new JArray();
            arguments.Add(new JArray(liveEvents)); // the one argument: the batch
            lock (_lock)
                foreach (var connection in _connections.Values)
                    if (connection.Subscribed)
                        Write(connection, new JObject
                        {
                            ["C"] = "d-" + ++connection.MessageId,
                            ["M"] = new JArray(new JObject { ["H"] = "eventHubLocal", ["M"] = "liveEvents", ["A"] = arguments })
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
            if (path == "/api/v1/authorization/tokens")
            {
                NameValueForm(request, out var form);
                if (request.HttpMethod != "POST" || form["grant_type"] != "password" || form["username"] != _user || form["password"] != _password)
                {
                    // A refused sign-in is told as an unauthorized client, the answer the plug-in's connection test reads.
                    Reply(context, 401, "{\"error\":\"invalid_client\"}");
                    return;
                }
                var issued = Guid.NewGuid().ToString("N");
                lock (_lock)
                    _tokens.Add(issued);
                Reply(context, 200, new JObject { ["access_token"] = issued, ["token_type"] = "bearer", ["expires_in"] = 3600 }.ToString());
                return;
            }
            if (path.StartsWith("/api/v1/"))
            {
                var bearer = request.Headers["Authorization"];
                bool allowed;
                lock (_lock)
                    allowed = bearer != null && bearer.StartsWith("Bearer ") && _tokens.Contains(bearer.Substring(7));
                if (!allowed)
                    Reply(context, 401, "");
                else if (path == "/api/v1/commands/door/open" && request.HttpMethod == "POST")
                {
                    NameValueForm(request, out var form);
                    OpenedDoors.Add(int.Parse(form["DoorId"]));
                    Reply(context, 200, "{\"status\":\"opened\"}");
                }
                else if (path == "/api/v1/doorgroups")
                    lock (_lock)
                        Reply(context, 200, new JArray(DoorGroups).ToString());
                else if (path == "/api/v1/doorgroups/root/doors")
                    lock (_lock)
                        Reply(context, 200, new JArray(RootDoors).ToString());
                else if (path.StartsWith("/api/v1/doorgroups/") && path.EndsWith("/doors")
                         && GroupDoors.TryGetValue(int.Parse(path.Split('/')[4]), out var doors))
                    lock (_lock)
                        Reply(context, 200, new JArray(doors).ToString());
                else
                    Reply(context, 404, "");
                return;
            }
            bool known;
            lock (_lock)
                known = request.QueryString["token"] != null && _tokens.Contains(request.QueryString["token"]);
            if (!known)
            {
                Reply(context, 401, "");
                return;
            }
            var action = path.Substring(path.LastIndexOf('/') + 1);
            var token = request.QueryString["connectionToken"];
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
                    NameValueForm(request, out var body);
                    Reply(context, 200, Invoke(token, JObject.Parse(body["data"])).ToString(Formatting.None));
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

        /// <summary>Runs a hub method the client calls: only "subscribeToLiveEvents" stands.</summary>
        private JObject Invoke(string token, JObject call)
        {
            var result = new JObject { ["I"] = call["I"] };
            if (!string.Equals((string)call["M"], "subscribeToLiveEvents", StringComparison.OrdinalIgnoreCase))
            {
                result["E"] = "'" + call["M"] + "' method could not be resolved.";
                return result;
            }
            lock (_lock)
            {
                if (token != null && _connections.TryGetValue(token, out var connection))
                    connection.Subscribed = true;
                Monitor.PulseAll(_lock);
            }
            return result;
        }

        private static void NameValueForm(HttpListenerRequest request, out System.Collections.Specialized.NameValueCollection form)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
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

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
