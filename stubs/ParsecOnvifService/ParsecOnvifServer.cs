// Stand-in for the access-control system's ONVIF services that 072's two-factor verification calls: an HttpListener on
// 127.0.0.1 answering the SOAP 1.2 operations its clients call: the device service's GetServices (the events and
// access-control services' addresses), the event service's CreatePullPointSubscription, the pull point's PullMessages
// (each subscription its own: the access-control events a caller raises, each once) and Unsubscribe, and the access-control service's
// GetAccessPointInfoList (the access points a caller adds) and ExternalAuthorization (each decision recorded).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ParsecOnvifService
{
    public sealed class ParsecOnvifServer : IDisposable
    {
        private const string Soap = "http://www.w3.org/2003/05/soap-envelope";
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();
        private readonly List<Queue<string>> _pullPoints = new List<Queue<string>>();
        private readonly List<Tuple<string, string, string>> _decisions = new List<Tuple<string, string, string>>();
        private readonly List<Tuple<string, string>> _accessPoints = new List<Tuple<string, string>>();
        private readonly Thread _thread;

        public ParsecOnvifServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/onvif/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public int Port { get; }

        public int Subscriptions { get { lock (_sync) return _pullPoints.Count; } }

        /// <summary>The decisions sent by ExternalAuthorization: access point, credential, decision.</summary>
        public IList<Tuple<string, string, string>> Decisions
        {
            get { lock (_decisions) return _decisions.ToList(); }
        }

        public void AddAccessPoint(string token, string name)
        {
            lock (_sync)
                _accessPoints.Add(Tuple.Create(token, name));
        }

        /// <summary>Raises an access-control event of an access point: the topic's source names the access point, its data the credential.</summary>
        public void RaiseEvent(string topic, string accessPointToken, string credentialToken)
        {
            var message =
                "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">" +
                SecurityElement.Escape(topic) + "</wsnt:Topic><wsnt:Message><Message xmlns=\"http://www.onvif.org/ver10/schema\" UtcTime=\"" +
                DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"><Source><SimpleItem Name=\"AccessPointToken\" Value=\"" +
                SecurityElement.Escape(accessPointToken) + "\"/></Source><Data><SimpleItem Name=\"CredentialToken\" Value=\"" +
                SecurityElement.Escape(credentialToken) + "\"/></Data></Message></wsnt:Message></wsnt:NotificationMessage>";
            lock (_sync)
            {
                foreach (var pullPoint in _pullPoints)
                    pullPoint.Enqueue(message);
                Monitor.PulseAll(_sync);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var operation = XDocument.Parse(body).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                Func<string, string> arg = name => operation.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                var baseAddress = $"http://127.0.0.1:{Port}/onvif";
                var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                var until = DateTime.UtcNow.AddMinutes(10).ToString("yyyy-MM-ddTHH:mm:ssZ");
                string result;
                switch (operation.Name.LocalName)
                {
                    case "GetServices":
                        result = "<tds:GetServicesResponse xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\">" +
                                 Service("http://www.onvif.org/ver10/device/wsdl", baseAddress + "/device_service") +
                                 Service("http://www.onvif.org/ver10/events/wsdl", baseAddress + "/events") +
                                 Service("http://www.onvif.org/ver10/accesscontrol/wsdl", baseAddress + "/accesscontrol") +
                                 "</tds:GetServicesResponse>";
                        break;
                    case "CreatePullPointSubscription":
                        int number;
                        lock (_sync)
                        {
                            _pullPoints.Add(new Queue<string>());
                            number = _pullPoints.Count - 1;
                        }
                        result = "<tev:CreatePullPointSubscriptionResponse xmlns:tev=\"http://www.onvif.org/ver10/events/wsdl\" " +
                                 "xmlns:wsa=\"http://www.w3.org/2005/08/addressing\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
                                 $"<tev:SubscriptionReference><wsa:Address>{baseAddress}/pullpoint/{number}</wsa:Address></tev:SubscriptionReference>" +
                                 $"<wsnt:CurrentTime>{now}</wsnt:CurrentTime><wsnt:TerminationTime>{until}</wsnt:TerminationTime>" +
                                 "</tev:CreatePullPointSubscriptionResponse>";
                        break;
                    case "PullMessages":
                        var messages = new StringBuilder();
                        lock (_sync)
                        {
                            var pending = _pullPoints[int.Parse(context.Request.Url.Segments.Last())];
                            // Holds the request up to a second while no event waits (the device holds it for the timeout asked).
                            if (pending.Count == 0)
                                Monitor.Wait(_sync, 1000);
                            while (pending.Count > 0)
                                messages.Append(pending.Dequeue());
                        }
                        result = "<tev:PullMessagesResponse xmlns:tev=\"http://www.onvif.org/ver10/events/wsdl\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
                                 $"<tev:CurrentTime>{now}</tev:CurrentTime><tev:TerminationTime>{until}</tev:TerminationTime>" +
                                 messages + "</tev:PullMessagesResponse>";
                        break;
                    case "Unsubscribe":
                        result = "<wsnt:UnsubscribeResponse xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\"/>";
                        break;
                    case "GetAccessPointInfoList":
                        var limit = int.Parse(arg("Limit") ?? "0");
                        lock (_sync)
                            result = "<tac:GetAccessPointInfoListResponse xmlns:tac=\"http://www.onvif.org/ver10/accesscontrol/wsdl\">" +
                                     string.Concat(_accessPoints.Take(limit).Select(a =>
                                         $"<tac:AccessPointInfo token=\"{SecurityElement.Escape(a.Item1)}\"><tac:Name>{SecurityElement.Escape(a.Item2)}</tac:Name></tac:AccessPointInfo>")) +
                                     "</tac:GetAccessPointInfoListResponse>";
                        break;
                    case "ExternalAuthorization":
                        lock (_decisions)
                            _decisions.Add(Tuple.Create(arg("AccessPointToken"), arg("CredentialToken"), arg("Decision")));
                        result = "<tac:ExternalAuthorizationResponse xmlns:tac=\"http://www.onvif.org/ver10/accesscontrol/wsdl\"/>";
                        break;
                    default:
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                        return;
                }
                var bytes = Encoding.UTF8.GetBytes($"<s:Envelope xmlns:s=\"{Soap}\"><s:Body>{result}</s:Body></s:Envelope>");
                context.Response.ContentType = "application/soap+xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }

        private static string Service(string ns, string address) =>
            $"<tds:Service><tds:Namespace>{ns}</tds:Namespace><tds:XAddr>{address}</tds:XAddr>" +
            "<tds:Version><tt:Major xmlns:tt=\"http://www.onvif.org/ver10/schema\">2</tt:Major><tt:Minor xmlns:tt=\"http://www.onvif.org/ver10/schema\">0</tt:Minor></tds:Version></tds:Service>";

        public void Dispose()
        {
            _listener.Close();
            lock (_sync)
                Monitor.PulseAll(_sync);
        }
    }
}
