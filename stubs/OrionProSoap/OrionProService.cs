// Stand-in for the Orion Pro integration module's SOAP service (urn:OrionProIntf-IOrionPro at <address>/soap/IOrionPro;
// it answers in the form the client writes its calls: Mono's WCF sends the rpc parts as literal XML in the operation's
// namespace) that 044's Orion plug-in calls: an HTTP listener on 127.0.0.1 answering only the
// operations the plug-in's client wrapper calls (login by MD5 password, token renewal, the sections, device items,
// entry points, event types, COM ports and devices it loads, a section's items (the settings' connection test), the items a login may control, events and their count
// in a time window, ControlItems; for face sync: persons, their count, a person by id, companies, a company by id) from the users,
// items, events, persons and companies put in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace OrionProSoap
{
    public sealed class OrionProService : IDisposable
    {
        public sealed class Event
        {
            public string EventId; public int EventTypeId; public DateTime EventDate; public string Description;
            public string LastName; public string FirstName; public string MiddleName; public string CardNo;
            public int PersonId; public int PassMode; public int ItemId; public string ItemType; public int SectionId;
            public string AccessPointName; public bool IsNoRights; public bool IsConfirmationWaiting;
        }

        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly List<Tuple<int, string>> _sections = new List<Tuple<int, string>>();
        private readonly List<Tuple<int, string, string>> _deviceItems = new List<Tuple<int, string, string>>();
        private readonly List<Tuple<int, string, bool>> _eventTypes = new List<Tuple<int, string, bool>>();
        private readonly List<Event> _events = new List<Event>();
        private readonly List<Tuple<int, string>> _companies = new List<Tuple<int, string>>();
        private readonly List<Person> _persons = new List<Person>();
        private readonly Dictionary<int, int> _itemSections = new Dictionary<int, int>();

        public sealed class Person
        {
            public int Id; public string LastName; public string FirstName; public string MiddleName; public int CompanyId;
            public bool IsDismissed; public byte[] Photo;
        }

        public OrionProService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "OrionProService" }.Start();
        }

        public int Port { get; }

        public string Address => "http://127.0.0.1:" + Port;

        /// <summary>The ControlItems commands received: the person id and the items' ids.</summary>
        public List<Tuple<int, int[]>> Commands { get; } = new List<Tuple<int, int[]>>();

        public void AddUser(string login, string password) { lock (_lock) _users[login] = password; }

        public void AddSection(int id, string name) { lock (_lock) _sections.Add(Tuple.Create(id, name)); }

        public void AddDeviceItem(int id, string name, string itemType) { lock (_lock) _deviceItems.Add(Tuple.Create(id, name, itemType)); }

        public void AddEventType(int id, string description, bool isAlarm) { lock (_lock) _eventTypes.Add(Tuple.Create(id, description, isAlarm)); }

        public void AddEvent(Event e) { lock (_lock) _events.Add(e); }

        public void AddSectionItem(int sectionId, int itemId) { lock (_lock) _itemSections[itemId] = sectionId; }

        public void AddCompany(int id, string name) { lock (_lock) _companies.Add(Tuple.Create(id, name)); }

        public void AddPerson(Person p) { lock (_lock) _persons.Add(p); }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    var request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    var body = (XmlElement)request.GetElementsByTagName("Body", Soap)[0];
                    var call = body.ChildNodes.OfType<XmlElement>().First(e => e.GetAttribute("id") == string.Empty);
                    string reply;
                    lock (_lock)
                        reply = Answer(call.LocalName, name => Arg(body, call, name));
                    var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + Soap +
                        "\"><SOAP-ENV:Body><" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\">" + reply + "</" + call.LocalName +
                        "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    var bytes = Encoding.UTF8.GetBytes(ex.Message);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        // A part of the call, following an encoded reference (href="#id") to the element it names.
        private static XmlElement Arg(XmlElement body, XmlElement call, string name)
        {
            var e = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name);
            return e == null ? null : Deref(body, e);
        }

        private static XmlElement Deref(XmlElement body, XmlElement e)
        {
            var href = e.GetAttribute("href");
            if (href.StartsWith("#"))
                return body.OwnerDocument.SelectNodes("//*[@id='" + href.Substring(1) + "']").OfType<XmlElement>().First();
            return e;
        }

        private static List<XmlElement> Items(Func<string, XmlElement> arg, string name)
        {
            var array = arg(name);
            if (array == null || array.GetAttribute("nil", Xsi) == "true")
                return new List<XmlElement>();
            var body = (XmlElement)array.OwnerDocument.GetElementsByTagName("Body", Soap)[0];
            return array.ChildNodes.OfType<XmlElement>().Select(i => Deref(body, i)).ToList();
        }

        private static string Value(XmlElement e, string name) =>
            e?.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name)?.InnerText;

        private string Answer(string operation, Func<string, XmlElement> arg)
        {
            if (operation == "GetLoginToken")
            {
                string password;
                var login = arg("Login")?.InnerText ?? string.Empty;
                if (!_users.TryGetValue(login, out password) || !string.Equals(Md5(password), arg("Md5Passw")?.InnerText, StringComparison.OrdinalIgnoreCase))
                    return Failure("TOperationResultString", "1", "Wrong login or password");
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = login;
                return Result("TOperationResultString", Str("OperationResult", token));
            }
            var tokenText = arg("Token")?.InnerText;
            if (tokenText == null || !_tokens.ContainsKey(tokenText))
                return Failure(ResultType(operation), "2", "Wrong token");
            switch (operation)
            {
                case "ExtendTokenExpiration":
                    return Result("TOperationResultString", Str("OperationResult", tokenText));
                case "GetSections":
                    return Result("TOperationResultSections", Array("TSection", _sections.Select(s => Int("Id", s.Item1) + Str("Name", s.Item2))));
                case "GetDevicesItems":
                    var types = Items(arg, "ItemTypes").Select(i => i.InnerText).ToList();
                    return Result("TOperationResultDeviceItems", Array("TDeviceItem", _deviceItems.Where(d => types.Count == 0 || types.Contains(d.Item3))
                        .Select(d => Int("Id", d.Item1) + Str("Name", d.Item2) + Str("ItemType", d.Item3))));
                case "GetSectionItems":
                    var sectionId = int.Parse(Value(arg("Section"), "Id"));
                    return Result("TOperationResultDeviceItems", Array("TDeviceItem", _deviceItems.Where(d => _itemSections.TryGetValue(d.Item1, out var s) && s == sectionId)
                        .Select(d => Int("Id", d.Item1) + Str("Name", d.Item2) + Str("ItemType", d.Item3))));
                case "GetItemsForLogin":
                    return Result("TOperationResultItems", Array("TItem", _deviceItems.Select(d => Int("ItemId", d.Item1) + Str("ItemType", d.Item3))));
                case "GetEventTypes":
                    return Result("TOperationResultEventTypes", Array("TEventType", _eventTypes.Select(t => Int("Id", t.Item1) + Str("Description", t.Item2) + Bool("IsAlarm", t.Item3))));
                case "GetEntryPointsCount":
                    return Result("TOperationResultInt", Int("OperationResult", 0));
                case "GetEntryPoints":
                    return Result("TOperationResultEntryPoints", Array("TEntryPoint", Enumerable.Empty<string>()));
                case "GetComPorts":
                    return Result("TOperationResultComPorts", Array("TComPort", Enumerable.Empty<string>()));
                case "GetDevices":
                    return Result("TOperationResultDevices", Array("TDevice", Enumerable.Empty<string>()));
                case "GetEventsCount":
                    return Result("TOperationResultInt", Int("OperationResult", Select(arg).Count()));
                case "GetEvents":
                    var events = Select(arg).Skip(int.Parse(arg("Offset").InnerText)).Take(int.Parse(arg("Count").InnerText));
                    return Result("TOperationResultEvents", Array("TEvent", events.Select(EventXml)));
                case "ControlItems":
                    var items = Items(arg, "Items");
                    Commands.Add(Tuple.Create(int.Parse(arg("PersonId").InnerText), items.Select(i => int.Parse(Value(i, "ItemId"))).ToArray()));
                    return Result("TOperationResultItems", Array("TItem", items.Select(i => Int("ItemId", int.Parse(Value(i, "ItemId"))) + Str("ItemType", Value(i, "ItemType")))));
                case "GetPersonsCount":
                    return Result("TOperationResultInt", Int("OperationResult", _persons.Count));
                case "GetPersons":
                    var withoutPhoto = arg("WithoutPhoto")?.InnerText == "true";
                    return Result("TOperationResultPersons", Array("TPersonData", _persons.Skip(int.Parse(arg("Offset").InnerText))
                        .Take(int.Parse(arg("Count").InnerText)).Select(p => PersonXml(p, withoutPhoto))));
                case "GetPersonById":
                    var person = _persons.FirstOrDefault(p => p.Id == int.Parse(arg("Id").InnerText));
                    return Result("TOperationResultPerson", person == null ? string.Empty
                        : "<OperationResult>" + PersonXml(person, arg("WithoutPhoto")?.InnerText == "true") + "</OperationResult>");
                case "GetCompanies":
                    return Result("TOperationResultCompanies", Array("TCompany", _companies.Select(c => Int("Id", c.Item1) + Str("Name", c.Item2))));
                case "GetCompanyById":
                    var company = _companies.FirstOrDefault(c => c.Item1 == int.Parse(arg("Id").InnerText));
                    return Result("TOperationResultCompany", company == null ? string.Empty
                        : "<OperationResult>" + Int("Id", company.Item1) + Str("Name", company.Item2) + "</OperationResult>");
                default:
                    throw new NotSupportedException("The Orion Pro stand-in does not answer " + operation);
            }
        }

        // The events of the asked time window, of the asked event types and sections where the call names some.
        private IEnumerable<Event> Select(Func<string, XmlElement> arg)
        {
            var begin = XmlConvert.ToDateTime(arg("BeginTime").InnerText, XmlDateTimeSerializationMode.Local);
            var end = XmlConvert.ToDateTime(arg("EndTime").InnerText, XmlDateTimeSerializationMode.Local);
            var types = Items(arg, "EventTypes").Select(t => int.Parse(Value(t, "Id"))).ToList();
            var sections = Items(arg, "Sections").Select(s => int.Parse(Value(s, "Id"))).ToList();
            return _events.Where(e => e.EventDate >= begin && e.EventDate <= end && (types.Count == 0 || types.Contains(e.EventTypeId))
                                      && (sections.Count == 0 || sections.Contains(e.SectionId))).OrderBy(e => e.EventDate).ToList();
        }

        private static string EventXml(Event e) =>
            Str("EventId", e.EventId) + Int("EventTypeId", e.EventTypeId) + "<EventDate>" +
            XmlConvert.ToString(e.EventDate, XmlDateTimeSerializationMode.RoundtripKind) + "</EventDate>" + Str("Description", e.Description) +
            Str("AccessPointName", e.AccessPointName) + Int("PassMode", e.PassMode) + Str("CardNo", e.CardNo) + Int("PersonId", e.PersonId) +
            Str("LastName", e.LastName) + Str("FirstName", e.FirstName) + Str("MiddleName", e.MiddleName) + Int("ItemId", e.ItemId) +
            Str("ItemType", e.ItemType) + Int("SectionId", e.SectionId) + "<AccessFlags>" +
            Bool("IsNoRights", e.IsNoRights) + Bool("IsConfirmationWaiting", e.IsConfirmationWaiting) + "</AccessFlags>";

        private string PersonXml(Person p, bool withoutPhoto) =>
            Int("Id", p.Id) + Str("LastName", p.LastName) + Str("FirstName", p.FirstName) + Str("MiddleName", p.MiddleName) +
            Str("Company", _companies.FirstOrDefault(c => c.Item1 == p.CompanyId)?.Item2) + Int("CompanyId", p.CompanyId) +
            (withoutPhoto || p.Photo == null ? string.Empty : "<Photo>" + Convert.ToBase64String(p.Photo) + "</Photo>") +
            Bool("IsDismissed", p.IsDismissed);

        private static string ResultType(string operation) =>
            operation == "GetEventsCount" || operation == "GetEntryPointsCount" ? "TOperationResultInt" : "TOperationResult";

        private static string Result(string type, string result) =>
            "<return>" + Bool("Success", true) + result + "</return>";

        private static string Failure(string type, string code, string description) =>
            "<return>" + Bool("Success", false) + "<ServiceError>" +
            Str("ErrorCode", code) + Str("Description", description) + "</ServiceError></return>";

        private static string Array(string type, IEnumerable<string> items)
        {
            var list = items.ToList();
            return "<OperationResult>" + string.Concat(list.Select(i => "<" + type + ">" + i + "</" + type + ">")) + "</OperationResult>";
        }

        private static string Str(string name, string value) =>
            "<" + name + ">" + SecurityElementEscape(value ?? string.Empty) + "</" + name + ">";

        private static string Int(string name, int value) =>
            "<" + name + ">" + value.ToString(CultureInfo.InvariantCulture) + "</" + name + ">";

        private static string Bool(string name, bool value) =>
            "<" + name + ">" + (value ? "true" : "false") + "</" + name + ">";

        private static string SecurityElementEscape(string text) => System.Security.SecurityElement.Escape(text);

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }
    }
}
