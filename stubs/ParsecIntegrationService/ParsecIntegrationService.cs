// Stand-in for the access-control system's SOAP integration service (IntegrationService.asmx) that 072's
// IntegrationServiceSoapClient calls: an HttpListener on 127.0.0.1 answering the SOAP 1.1 operations the event
// receivers call (OpenSession against its domains' logins, GetHardwareEventsResolved: the domain's events past the
// index asked for, as the service's JSON strings, CloseSession), the settings editor's GetDomains and face sync's
// GetOrgUnitsHierarhy, GetOrgUnitsHierarhyWithPersons, GetPersonScheduleFixes, GetPerson and GetOrgUnit, with the events,
// org units and persons a caller adds.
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
using Newtonsoft.Json;

namespace ParsecIntegrationService
{
    public sealed class ParsecIntegrationServer : IDisposable
    {
        private const string Ns = "http://parsec.ru/Parsec3IntergationService";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Tuple<string, string>> _logins = new Dictionary<string, Tuple<string, string>>();
        private readonly Dictionary<Guid, string> _sessions = new Dictionary<Guid, string>();
        private readonly List<Tuple<string, int, string>> _events = new List<Tuple<string, int, string>>();
        private readonly List<Tuple<string, Guid, string, Guid>> _orgUnits = new List<Tuple<string, Guid, string, Guid>>();
        private readonly List<Person> _persons = new List<Person>();
        private readonly Thread _thread;

        /// <summary>A person of a domain's org unit, with the schedule fix types set for it.</summary>
        public sealed class Person
        {
            public string Domain; public Guid Id; public string FirstName; public string LastName; public string MiddleName;
            public Guid OrgId; public byte[] Photo; public int[] ScheduleFixTypes = new int[0];
        }
        private int _lastIndex;

        public ParsecIntegrationServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/IntegrationService/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public int Port { get; }

        public void AddDomain(string domain, string userName, string password)
        {
            lock (_logins)
                _logins[domain] = Tuple.Create(userName, password);
        }

        /// <summary>Adds an organisational unit (a group of persons) to a domain, under its parent unit.</summary>
        public void AddOrgUnit(string domain, Guid id, string name, Guid parentId)
        {
            lock (_logins)
                _orgUnits.Add(Tuple.Create(domain, id, name, parentId));
        }

        public void AddPerson(Person person)
        {
            lock (_logins)
                _persons.Add(person);
        }

        private static string PersonXml(Person p, bool withPhoto) =>
            $"<ID>{p.Id}</ID><FIRST_NAME>{SecurityElement.Escape(p.FirstName)}</FIRST_NAME><LAST_NAME>{SecurityElement.Escape(p.LastName)}</LAST_NAME>" +
            $"<MIDDLE_NAME>{SecurityElement.Escape(p.MiddleName)}</MIDDLE_NAME><ORG_ID>{p.OrgId}</ORG_ID>" +
            (withPhoto && p.Photo != null ? $"<PHOTO>{Convert.ToBase64String(p.Photo)}</PHOTO>" : "");

        /// <summary>Raises an event of a domain's territory (door): the service gives it the next index.</summary>
        public void RaiseEvent(string domain, int code, string codeName, Guid territoryId, string territoryName, string user)
        {
            lock (_logins)
            {
                var index = ++_lastIndex;
                var json = JsonConvert.SerializeObject(new
                {
                    ID = Guid.NewGuid(), Index = index,
                    Code = new { Raw = code.ToString(), Resolved = codeName },
                    Territories = new[] { new { Raw = territoryId.ToString(), Resolved = territoryName } },
                    Date = DateTime.Now.ToString("d MM yyyy HH:mm:ss"),
                    User = new { Raw = Guid.NewGuid().ToString(), Resolved = user }
                });
                _events.Add(Tuple.Create(domain, index, json));
            }
        }

        public int OpenSessions
        {
            get { lock (_logins) return _sessions.Count; }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XDocument request;
            using (var reader = new StreamReader(context.Request.InputStream))
                request = XDocument.Parse(reader.ReadToEnd());
            var body = request.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
            Func<string, string> arg = name => body.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            string reply;
            lock (_logins)
            {
                switch (body.Name.LocalName)
                {
                    case "OpenSession":
                        Tuple<string, string> login;
                        if (arg("domain") == null || !_logins.TryGetValue(arg("domain"), out login) ||
                            login.Item1 != arg("userName") || login.Item2 != arg("password"))
                        {
                            reply = "<OpenSessionResult><Result>-1</Result><ErrorMessage>Wrong domain, user name or password</ErrorMessage></OpenSessionResult>";
                            break;
                        }
                        var session = Guid.NewGuid();
                        _sessions[session] = arg("domain");
                        reply = $"<OpenSessionResult><Result>0</Result><Value><SessionID>{session}</SessionID>" +
                                $"<RootOrgUnitID>{Guid.Empty}</RootOrgUnitID><RootTerritoryID>{Guid.Empty}</RootTerritoryID></Value></OpenSessionResult>";
                        break;
                    case "GetHardwareEventsResolved":
                        string domain;
                        if (!_sessions.TryGetValue(Guid.Parse(arg("sessionID")), out domain))
                            throw new InvalidOperationException("No such session");
                        var from = int.Parse(arg("fromIndex"));
                        reply = "<GetHardwareEventsResolvedResult>" + string.Concat(_events
                            .Where(e => e.Item1 == domain && e.Item2 > from)
                            .Select(e => "<string>" + SecurityElement.Escape(e.Item3) + "</string>")) + "</GetHardwareEventsResolvedResult>";
                        break;
                    case "GetDomains":
                        reply = "<GetDomainsResult>" + string.Concat(_logins.Keys.Select(d =>
                            $"<Domain><NAME>{SecurityElement.Escape(d)}</NAME><VISITOR_CONTROL>false</VISITOR_CONTROL><IS_SYSTEM>false</IS_SYSTEM></Domain>")) +
                                "</GetDomainsResult>";
                        break;
                    case "GetOrgUnitsHierarhy":
                        string unitsDomain;
                        if (!_sessions.TryGetValue(Guid.Parse(arg("sessionID")), out unitsDomain))
                            throw new InvalidOperationException("No such session");
                        reply = "<GetOrgUnitsHierarhyResult>" + string.Concat(_orgUnits.Where(u => u.Item1 == unitsDomain)
                            .Select(u => $"<OrgUnit><ID>{u.Item2}</ID><NAME>{SecurityElement.Escape(u.Item3)}</NAME>" +
                                         $"<PARENT_ID>{u.Item4}</PARENT_ID></OrgUnit>")) + "</GetOrgUnitsHierarhyResult>";
                        break;
                    case "GetOrgUnitsHierarhyWithPersons":
                        string personsDomain;
                        if (!_sessions.TryGetValue(Guid.Parse(arg("sessionID")), out personsDomain))
                            throw new InvalidOperationException("No such session");
                        const string xsi = "xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"";
                        reply = "<GetOrgUnitsHierarhyWithPersonsResult>" + string.Concat(_orgUnits.Where(u => u.Item1 == personsDomain)
                            .Select(u => $"<BaseObject i:type=\"OrgUnit\" {xsi}><ID>{u.Item2}</ID><NAME>{SecurityElement.Escape(u.Item3)}</NAME>" +
                                         $"<PARENT_ID>{u.Item4}</PARENT_ID></BaseObject>")) + string.Concat(_persons.Where(p => p.Domain == personsDomain)
                            .Select(p => $"<BaseObject i:type=\"Person\" {xsi}>" + PersonXml(p, false) + "</BaseObject>")) +
                                "</GetOrgUnitsHierarhyWithPersonsResult>";
                        break;
                    case "GetPersonScheduleFixes":
                        var fixes = _persons.FirstOrDefault(p => p.Id == Guid.Parse(arg("personID")))?.ScheduleFixTypes ?? new int[0];
                        reply = "<GetPersonScheduleFixesResult>" + string.Concat(fixes.Select(t => $"<PersonScheduleFix><TYPE_ID>{t}</TYPE_ID></PersonScheduleFix>")) +
                                "</GetPersonScheduleFixesResult>";
                        break;
                    case "GetOrgUnit":
                        var unit = _orgUnits.FirstOrDefault(u => u.Item2 == Guid.Parse(arg("orgUnitID")));
                        reply = unit == null ? "" : $"<GetOrgUnitResult><ID>{unit.Item2}</ID><NAME>{SecurityElement.Escape(unit.Item3)}</NAME>" +
                                                    $"<PARENT_ID>{unit.Item4}</PARENT_ID></GetOrgUnitResult>";
                        break;
                    case "GetPerson":
                        var found = _persons.FirstOrDefault(p => p.Id == Guid.Parse(arg("personID")));
                        reply = found == null ? "" : "<GetPersonResult>" + PersonXml(found, true) + "</GetPersonResult>";
                        break;
                    case "CloseSession":
                        _sessions.Remove(Guid.Parse(arg("sessionID")));
                        reply = "";
                        break;
                    default:
                        throw new NotSupportedException(body.Name.LocalName);
                }
            }
            var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                           $"<{body.Name.LocalName}Response xmlns=\"{Ns}\">{reply}</{body.Name.LocalName}Response></s:Body></s:Envelope>";
            var bytes = Encoding.UTF8.GetBytes(envelope);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Close();
            _thread.Join(5000);
        }
    }
}
