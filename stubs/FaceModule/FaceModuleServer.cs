// Stand-in for the face recognition module's REST API of a video server (api/faceconfig, api/faces, api/faces-groups),
// which the external-system data synchronization (066) writes persons and groups to: the face module is not in this
// source. It listens on 127.0.0.1 (a TcpListener), checks the client's Basic credentials (login : password hash), keeps the faces and
// groups it is sent, pages and filters them (field='value' clauses joined by AND) and adds, replaces and deletes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.FaceModule
{
    public sealed class FaceModuleServer : IDisposable
    {
        private static readonly Regex Clause = new Regex(@"(\w+)='((?:[^']|'')*)'");

        private readonly TcpListener _listener;
        private readonly string _authorization;
        private readonly string _moduleName;
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, List<JObject>> _items = new Dictionary<string, List<JObject>>
        {
            { "faces", new List<JObject>() },
            { "faces-groups", new List<JObject>() }
        };

        /// <summary>On the given port of 127.0.0.1 (the video server's port, where its REST API is); 0: a free one.</summary>
        public FaceModuleServer(string login, string password, string moduleName, int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + Gardalor.MD5Helper.MD5Hash(password)));
            _moduleName = moduleName;
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "Face module stand-in" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>The faces the module holds.</summary>
        public IList<JObject> Faces
        {
            get { lock (_syncRoot) return _items["faces"].ToList(); }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var requestLine = ReadLine(stream).Split(' ');
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                            headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                        string length;
                        var content = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                        for (var read = 0; read < content.Length;)
                            read += stream.Read(content, read, content.Length - read);
                        int status;
                        string authorization;
                        headers.TryGetValue("Authorization", out authorization);
                        var body = Encoding.UTF8.GetBytes(Answer(requestLine[0], new Uri("http://127.0.0.1" + requestLine[1]), authorization,
                            Encoding.UTF8.GetString(content), out status).ToString(Newtonsoft.Json.Formatting.None));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (status == 200 ? "OK" : "Error") + "\r\nContent-Type: application/json\r\n"
                            + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new EndOfStreamException();
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        private JToken Answer(string method, Uri url, string authorization, string content, out int status)
        {
            status = 200;
            var query = System.Web.HttpUtility.ParseQueryString(url.Query);
            if (authorization != _authorization)
            {
                status = 401;
                return Error("Unauthorized");
            }
            var segments = url.AbsolutePath.Trim('/').Split('/');
            if (segments.Length == 2 && segments[1] == "faceconfig")
                return new JObject { ["faces_modules"] = new JArray(new JObject { ["name"] = _moduleName, ["enabled"] = true }) };

            List<JObject> items;
            if (segments.Length < 2 || segments[0] != "api" || !_items.TryGetValue(segments[1], out items) || query["module"] != _moduleName)
            {
                status = 404;
                return Error("Not found");
            }
            lock (_syncRoot)
            {
                var id = segments.Length > 2 ? segments[2] : null;
                var item = id == null ? null : items.FirstOrDefault(i => string.Equals((string)i["id"], id, StringComparison.OrdinalIgnoreCase));
                switch (method)
                {
                    case "GET" when id == null:
                        return Portion(segments[1], items, query);
                    case "POST" when id == null:
                        item = JObject.Parse(content);
                        items.Add(item);
                        return item;
                    case "GET" when item != null:
                        return item;
                    case "PUT" when item != null:
                        items[items.IndexOf(item)] = JObject.Parse(content);
                        return items.First(i => (string)i["id"] == (string)item["id"]);
                    case "DELETE" when item != null:
                        items.Remove(item);
                        return new JObject();
                }
            }
            status = 404;
            return Error("Not found");
        }

        private static JObject Portion(string resource, List<JObject> items, System.Collections.Specialized.NameValueCollection query)
        {
            var clauses = Clause.Matches(query["filter"] ?? string.Empty).Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Replace("''", "'"))).ToList();
            var matching = items.Where(i => clauses.All(c => (string)i[c.Key] == c.Value)).ToList();
            var offset = int.Parse(query["offset"] ?? "0");
            var portion = int.Parse(query["portion"] ?? int.MaxValue.ToString());
            return new JObject
            {
                ["offset"] = offset,
                ["portion"] = portion,
                ["total_count"] = matching.Count,
                [resource == "faces" ? "faces" : "groups"] = new JArray(matching.Skip(offset).Take(portion).ToArray())
            };
        }

        private static JObject Error(string message)
        {
            return new JObject { ["ErrorMessage"] = message };
        }
    }
}
