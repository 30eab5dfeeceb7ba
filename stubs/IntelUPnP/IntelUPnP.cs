// Stands in for the Intel UPnP device stack (Intel.UPNP): a root device announced by SSDP whose description, service
// descriptions and SOAP actions are served over HTTP, the actions dispatched to the service object's methods; and a
// control point that finds devices by SSDP search and reads their descriptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Intel.UPNP
{
    /// <summary>An object that brings a UPnP service to a device.</summary>
    public interface IUPnPService
    {
        UPnPService GetUPnPService();
    }

    /// <summary>An action's failure with the UPnP error code the client receives in the SOAP fault.</summary>
    public class UPnPCustomException : Exception
    {
        public UPnPCustomException(int errorCode, string errorDescription) : base(errorDescription)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    /// <summary>A state variable of a service: its value, and the action arguments it describes.</summary>
    public class UPnPStateVariable
    {
        public delegate void ModifiedHandler(UPnPStateVariable sender, object NewValue);

        private readonly List<KeyValuePair<string, string>> _associations = new List<KeyValuePair<string, string>>();
        private object _value;

        public UPnPStateVariable(string name, Type type, bool sendEvent)
        {
            Name = name;
            ValueType = type;
            SendEvent = sendEvent;
        }

        public event ModifiedHandler OnModified;

        public string Name { get; private set; }

        public Type ValueType { get; private set; }

        public bool SendEvent { get; private set; }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                var handler = OnModified;
                if (handler != null)
                    handler(this, value);
            }
        }

        /// <summary>Declares the variable as the type of an action's argument.</summary>
        public void AddAssociation(string actionName, string argumentName)
        {
            _associations.Add(new KeyValuePair<string, string>(actionName, argumentName));
        }

        internal bool IsAssociatedWith(string actionName, string argumentName)
        {
            return _associations.Any(a => a.Key == actionName && a.Value == argumentName);
        }
    }

    /// <summary>
    /// A state variable whose change events are moderated: sent at most once a ModerationPeriod (seconds), the values
    /// in between combined by the Accumulator. The stack sends no events, so both are only kept.
    /// </summary>
    public class UPnPModeratedStateVariable : UPnPStateVariable
    {
        public interface IAccumulator
        {
            object Merge(object current, object newObject);

            object Reset();
        }

        public UPnPModeratedStateVariable(string name, Type type, bool sendEvent) : base(name, type, sendEvent)
        {
        }

        public IAccumulator Accumulator { get; set; }

        public double ModerationPeriod { get; set; }
    }

    /// <summary>
    /// A service of a device: its state variables and the actions it offers, each a public method of the service's
    /// instance object with the action's name (in parameters are the action's in arguments, out parameters its out
    /// arguments). During an action the caller's and the receiving end points are known to the thread running it.
    /// </summary>
    public class UPnPService
    {
        [ThreadStatic]
        private static IPEndPoint _caller;
        [ThreadStatic]
        private static IPEndPoint _receiver;

        private readonly object _instance;
        private readonly List<UPnPStateVariable> _variables = new List<UPnPStateVariable>();
        private readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        public UPnPService(double version, string serviceId, string serviceType, bool isStandard, object instance)
        {
            Version = version.ToString("0.0", CultureInfo.CurrentCulture);
            ServiceID = serviceId;
            ServiceURN = serviceType;
            IsStandard = isStandard;
            _instance = instance;
        }

        public string Version { get; private set; }

        public string ServiceID { get; set; }

        public string ServiceURN { get; private set; }

        public bool IsStandard { get; private set; }

        internal IEnumerable<UPnPStateVariable> StateVariables
        {
            get { lock (_variables) return _variables.ToArray(); }
        }

        internal IEnumerable<MethodInfo> Methods
        {
            get { lock (_methods) return _methods.Values.ToArray(); }
        }

        public void AddStateVariable(UPnPStateVariable variable)
        {
            lock (_variables)
                _variables.Add(variable);
        }

        public void RemoveStateVariable(UPnPStateVariable variable)
        {
            lock (_variables)
                _variables.Remove(variable);
        }

        /// <summary>Null when the service has no variable of that name.</summary>
        public UPnPStateVariable GetStateVariableObject(string name)
        {
            lock (_variables)
                return _variables.FirstOrDefault(v => v.Name == name);
        }

        public void SetStateVariable(string name, object value)
        {
            GetExistingVariable(name).Value = value;
        }

        public object GetStateVariable(string name)
        {
            return GetExistingVariable(name).Value;
        }

        /// <summary>Offers the instance object's public method of that name as an action.</summary>
        public void AddMethod(string methodName)
        {
            var method = _instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
            if (method == null)
                throw new ArgumentException("The service object has no method " + methodName, "methodName");
            lock (_methods)
                _methods[methodName] = method;
        }

        public void RemoveMethod(string methodName)
        {
            lock (_methods)
                _methods.Remove(methodName);
        }

        /// <summary>The end point the action running on this thread was called from; null outside an action.</summary>
        public IPEndPoint GetCaller()
        {
            return _caller;
        }

        /// <summary>The end point the action running on this thread was received on; null outside an action.</summary>
        public IPEndPoint GetReceiver()
        {
            return _receiver;
        }

        /// <summary>
        /// Runs an action with its in arguments (by name) and gives its out arguments (by name), in the order the
        /// method declares them.
        /// </summary>
        internal IList<KeyValuePair<string, object>> Invoke(string actionName, IDictionary<string, string> inArguments, IPEndPoint caller, IPEndPoint receiver)
        {
            MethodInfo method;
            lock (_methods)
                _methods.TryGetValue(actionName, out method);
            if (method == null)
                throw new UPnPCustomException(401, "Invalid Action");

            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                    continue;
                string text;
                inArguments.TryGetValue(parameters[i].Name, out text);
                values[i] = FromText(text, parameters[i].ParameterType);
            }

            _caller = caller;
            _receiver = receiver;
            try
            {
                method.Invoke(_instance, values);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally
            {
                _caller = null;
                _receiver = null;
            }
            return parameters.Where(p => p.IsOut).Select(p => new KeyValuePair<string, object>(p.Name, values[p.Position])).ToList();
        }

        internal static string ToText(object value)
        {
            if (value == null)
                return string.Empty;
            var bytes = value as byte[];
            return bytes != null ? Convert.ToBase64String(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static string DataType(Type type)
        {
            if (type == typeof(byte[]))
                return "bin.base64";
            if (type == typeof(bool))
                return "boolean";
            if (type == typeof(int))
                return "i4";
            return "string";
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(byte[]))
                return string.IsNullOrEmpty(text) ? new byte[0] : Convert.FromBase64String(text);
            if (type == typeof(string))
                return text ?? string.Empty;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private UPnPStateVariable GetExistingVariable(string name)
        {
            var variable = GetStateVariableObject(name);
            if (variable == null)
                throw new ArgumentException("The service has no state variable " + name, "name");
            return variable;
        }
    }

    /// <summary>
    /// A root device: started, it serves its description, its services' descriptions and their SOAP actions over
    /// HTTP on a port of its own, announces itself by SSDP every advertisement interval and answers SSDP searches for
    /// it; stopped, it says goodbye and closes.
    /// </summary>
    public class UPnPDevice
    {
        /// <summary>Where the SSDP announcements go and searches are heard: the SSDP multicast group.</summary>
        public static IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private readonly int _advertisementSeconds;
        private readonly string _udn;
        private readonly List<KeyValuePair<string, string>> _customFields = new List<KeyValuePair<string, string>>();
        private readonly List<UPnPService> _services = new List<UPnPService>();
        private readonly object _syncRoot = new object();
        private HttpListener _listener;
        private UdpClient _ssdp;
        private Timer _advertiser;
        private int _port;

        private UPnPDevice(int advertisementSeconds, double version, string udn)
        {
            _advertisementSeconds = advertisementSeconds;
            _udn = udn;
            Version = version;
        }

        public static UPnPDevice CreateRootDevice(int advertisementSeconds, double version, string udn)
        {
            return new UPnPDevice(advertisementSeconds, version, udn);
        }

        public double Version { get; private set; }

        public string FriendlyName { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerURL { get; set; }

        public string ModelName { get; set; }

        public string ModelDescription { get; set; }

        public string ModelNumber { get; set; }

        public bool HasPresentation { get; set; }

        public string DeviceURN { get; set; }

        /// <summary>A found device's presentation page (its description's presentationURL); null when it gives none.</summary>
        public string PresentationURL { get; set; }

        /// <summary>Where a found device's description was read (the LOCATION of its search answer).</summary>
        public Uri BaseURL { get; set; }

        /// <summary>A device a control point found, as its description at the location tells it.</summary>
        internal static UPnPDevice FromDescription(Uri location, XElement device)
        {
            Func<string, string> value = name => device.Elements().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault();
            return new UPnPDevice(0, 1.0, value("UDN"))
            {
                DeviceURN = value("deviceType"),
                FriendlyName = value("friendlyName"),
                Manufacturer = value("manufacturer"),
                ManufacturerURL = value("manufacturerURL"),
                ModelDescription = value("modelDescription"),
                ModelName = value("modelName"),
                ModelNumber = value("modelNumber"),
                PresentationURL = value("presentationURL"),
                BaseURL = location,
            };
        }

        internal string UniqueDeviceName
        {
            get { return _udn; }
        }

        /// <summary>The port the started device serves HTTP on; 0 while stopped.</summary>
        public int Port
        {
            get { lock (_syncRoot) return _port; }
        }

        /// <summary>Adds an element of the namespace to the device's description.</summary>
        public void AddCustomFieldInDescription(string fieldName, string fieldValue, string nameSpace)
        {
            _customFields.Add(new KeyValuePair<string, string>(nameSpace + "|" + fieldName, fieldValue));
        }

        public void AddService(IUPnPService service)
        {
            lock (_services)
                _services.Add(service.GetUPnPService());
        }

        public void StartDevice()
        {
            lock (_syncRoot)
            {
                if (_listener != null)
                    return;
                var probe = new TcpListener(IPAddress.Any, 0);
                probe.Start();
                _port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://+:" + _port + "/");
                try
                {
                    _listener.Start();
                    _listener.BeginGetContext(OnRequest, _listener);

                    _ssdp = new UdpClient();
                    _ssdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    _ssdp.Client.Bind(new IPEndPoint(IPAddress.Any, SsdpEndPoint.Port));
                    if (IsMulticast(SsdpEndPoint.Address))
                        _ssdp.JoinMulticastGroup(SsdpEndPoint.Address);
                    _ssdp.BeginReceive(OnSsdp, _ssdp);
                }
                catch
                {
                    // a device that cannot listen is left stopped
                    if (_ssdp != null)
                        _ssdp.Close();
                    _listener.Close();
                    _listener = null;
                    _ssdp = null;
                    _port = 0;
                    throw;
                }
                _advertiser = new Timer(state => Announce("ssdp:alive"), null, TimeSpan.Zero, TimeSpan.FromSeconds(Math.Max(1, _advertisementSeconds)));
            }
        }

        public void StopDevice()
        {
            lock (_syncRoot)
            {
                if (_listener == null)
                    return;
                _advertiser.Dispose();
                Announce("ssdp:byebye");
                _ssdp.Close();
                _listener.Close();
                _listener = null;
                _ssdp = null;
                _port = 0;
            }
        }

        private static bool IsMulticast(IPAddress address)
        {
            var first = address.GetAddressBytes()[0];
            return address.AddressFamily == AddressFamily.InterNetwork && first >= 224 && first <= 239;
        }

        private IEnumerable<string> Targets()
        {
            yield return "upnp:rootdevice";
            yield return _udn;
            yield return DeviceURN;
            lock (_services)
                foreach (var service in _services)
                    yield return service.ServiceURN;
        }

        private string Location(IPAddress address)
        {
            return "http://" + address + ":" + _port + "/device.xml";
        }

        private static IPAddress LocalAddressTowards(IPEndPoint remote)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(remote);
                return ((IPEndPoint)socket.LocalEndPoint).Address;
            }
        }

        private void Announce(string kind)
        {
            try
            {
                var client = _ssdp;
                if (client == null)
                    return;
                var location = Location(LocalAddressTowards(SsdpEndPoint));
                foreach (var target in Targets().Where(t => !string.IsNullOrEmpty(t)))
                {
                    var message = "NOTIFY * HTTP/1.1\r\nHOST: " + SsdpEndPoint + "\r\nCACHE-CONTROL: max-age=" + (_advertisementSeconds * 2) +
                                  "\r\nLOCATION: " + location + "\r\nNT: " + target + "\r\nNTS: " + kind + "\r\nUSN: " + Usn(target) + "\r\n\r\n";
                    var bytes = Encoding.ASCII.GetBytes(message);
                    client.Send(bytes, bytes.Length, SsdpEndPoint);
                }
            }
            catch (Exception)
            {
                // an announcement that cannot go out is sent again at the next interval
            }
        }

        private string Usn(string target)
        {
            return target == _udn ? _udn : _udn + "::" + target;
        }

        /// <summary>Answers an M-SEARCH for all devices, root devices, this device or one of its services.</summary>
        private void OnSsdp(IAsyncResult result)
        {
            var client = (UdpClient)result.AsyncState;
            IPEndPoint remote = null;
            byte[] bytes;
            try
            {
                bytes = client.EndReceive(result, ref remote);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                bytes = null;
            }
            try
            {
                if (bytes != null)
                {
                    var lines = Encoding.ASCII.GetString(bytes).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    if (lines[0].StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
                    {
                        var st = lines.Where(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(3).Trim()).FirstOrDefault();
                        var targets = st == "ssdp:all" ? Targets().ToList() : Targets().Where(t => t == st).ToList();
                        foreach (var target in targets)
                        {
                            var message = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=" + (_advertisementSeconds * 2) + "\r\nEXT:\r\nLOCATION: " +
                                          Location(LocalAddressTowards(remote)) + "\r\nST: " + target + "\r\nUSN: " + Usn(target) + "\r\n\r\n";
                            var answer = Encoding.ASCII.GetBytes(message);
                            client.Send(answer, answer.Length, remote);
                        }
                    }
                }
                client.BeginReceive(OnSsdp, client);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, listener);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                Serve(context);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            List<UPnPService> services;
            lock (_services)
                services = _services.ToList();

            if (path == "device.xml")
            {
                Write(context, 200, DeviceDescription(services));
                return;
            }
            for (int i = 0; i < services.Count; i++)
            {
                if (path == "service" + i + "/scpd.xml")
                {
                    Write(context, 200, ServiceDescription(services[i]));
                    return;
                }
                if (path == "service" + i + "/control" && context.Request.HttpMethod == "POST")
                {
                    Control(context, services[i]);
                    return;
                }
            }
            context.Response.StatusCode = 404;
        }

        private static void Write(HttpListenerContext context, int status, string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=\"utf-8\"";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private string DeviceDescription(IList<UPnPService> services)
        {
            XNamespace ns = "urn:schemas-upnp-org:device-1-0";
            var device = new XElement(ns + "device",
                new XElement(ns + "deviceType", DeviceURN),
                new XElement(ns + "friendlyName", FriendlyName),
                new XElement(ns + "manufacturer", Manufacturer),
                new XElement(ns + "manufacturerURL", ManufacturerURL),
                new XElement(ns + "modelDescription", ModelDescription),
                new XElement(ns + "modelName", ModelName),
                new XElement(ns + "modelNumber", ModelNumber),
                new XElement(ns + "UDN", _udn));
            foreach (var field in _customFields)
            {
                var parts = field.Key.Split(new[] { '|' }, 2);
                device.Add(new XElement(XNamespace.Get(parts[0]) + parts[1], field.Value));
            }
            device.Add(new XElement(ns + "serviceList", services.Select((s, i) => new XElement(ns + "service",
                new XElement(ns + "serviceType", s.ServiceURN),
                new XElement(ns + "serviceId", s.ServiceID),
                new XElement(ns + "SCPDURL", "/service" + i + "/scpd.xml"),
                new XElement(ns + "controlURL", "/service" + i + "/control"),
                new XElement(ns + "eventSubURL", "/service" + i + "/event")))));
            var root = new XElement(ns + "root",
                new XElement(ns + "specVersion", new XElement(ns + "major", "1"), new XElement(ns + "minor", "0")),
                device);
            return new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + root;
        }

        private static string ServiceDescription(UPnPService service)
        {
            XNamespace ns = "urn:schemas-upnp-org:service-1-0";
            var variables = service.StateVariables.ToList();
            var actions = service.Methods.Select(m => new XElement(ns + "action",
                new XElement(ns + "name", m.Name),
                new XElement(ns + "argumentList", m.GetParameters().Select(p => new XElement(ns + "argument",
                    new XElement(ns + "name", p.Name),
                    new XElement(ns + "direction", p.IsOut ? "out" : "in"),
                    new XElement(ns + "relatedStateVariable",
                        variables.Where(v => v.IsAssociatedWith(m.Name, p.Name)).Select(v => v.Name).FirstOrDefault()))))));
            var table = variables.Select(v => new XElement(ns + "stateVariable",
                new XAttribute("sendEvents", v.SendEvent ? "yes" : "no"),
                new XElement(ns + "name", v.Name),
                new XElement(ns + "dataType", UPnPService.DataType(v.ValueType))));
            var scpd = new XElement(ns + "scpd",
                new XElement(ns + "specVersion", new XElement(ns + "major", "1"), new XElement(ns + "minor", "0")),
                new XElement(ns + "actionList", actions),
                new XElement(ns + "serviceStateTable", table));
            return new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + scpd;
        }

        /// <summary>Runs the SOAP action the request names and answers with its out arguments or a UPnP fault.</summary>
        private static void Control(HttpListenerContext context, UPnPService service)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XElement body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = XDocument.Parse(reader.ReadToEnd()).Root.Element(soap + "Body");
            var call = body == null ? null : body.Elements().FirstOrDefault();
            if (call == null)
            {
                context.Response.StatusCode = 400;
                return;
            }
            var arguments = call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            XElement answer;
            int status = 200;
            try
            {
                var outArguments = service.Invoke(call.Name.LocalName, arguments, context.Request.RemoteEndPoint, context.Request.LocalEndPoint);
                XNamespace u = service.ServiceURN;
                answer = new XElement(u + (call.Name.LocalName + "Response"), new XAttribute(XNamespace.Xmlns + "u", service.ServiceURN),
                    outArguments.Select(a => new XElement(a.Key, UPnPService.ToText(a.Value))));
            }
            catch (Exception e)
            {
                var custom = e as UPnPCustomException;
                XNamespace control = "urn:schemas-upnp-org:control-1-0";
                status = 500;
                answer = new XElement(soap + "Fault",
                    new XElement("faultcode", "s:Client"),
                    new XElement("faultstring", "UPnPError"),
                    new XElement("detail", new XElement(control + "UPnPError",
                        new XElement(control + "errorCode", custom != null ? custom.ErrorCode : 501),
                        new XElement(control + "errorDescription", e.Message))));
            }
            var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap.NamespaceName),
                new XAttribute(soap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(soap + "Body", answer));
            Write(context, status, new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + envelope);
        }
    }

    /// <summary>
    /// Finds the UPnP devices on the network: searches with SSDP M-SEARCH (to UPnPDevice.SsdpEndPoint) every few
    /// seconds, reads each answering device's description at its LOCATION and tells OnAddedDevice of each device once.
    /// It searches while anyone listens to OnAddedDevice.
    /// </summary>
    public class UPnPSmartControlPoint
    {
        public delegate void DeviceHandler(UPnPSmartControlPoint sender, UPnPDevice device);

        private readonly object _syncRoot = new object();
        private readonly HashSet<string> _found = new HashSet<string>();
        private DeviceHandler _onAddedDevice;
        private UdpClient _client;
        private Timer _searcher;

        public UPnPSmartControlPoint(DeviceHandler onAddedDevice)
        {
            OnAddedDevice += onAddedDevice;
        }

        public event DeviceHandler OnAddedDevice
        {
            add
            {
                lock (_syncRoot)
                {
                    _onAddedDevice += value;
                    if (_onAddedDevice != null && _client == null)
                        Start();
                }
            }
            remove
            {
                lock (_syncRoot)
                {
                    _onAddedDevice -= value;
                    if (_onAddedDevice == null && _client != null)
                    {
                        _searcher.Dispose();
                        _client.Close();
                        _client = null;
                    }
                }
            }
        }

        private void Start()
        {
            _client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            _client.BeginReceive(OnAnswer, _client);
            var client = _client;
            _searcher = new Timer(state => Search(client), null, TimeSpan.Zero, TimeSpan.FromSeconds(3));
        }

        private static void Search(UdpClient client)
        {
            try
            {
                var message = "M-SEARCH * HTTP/1.1\r\nHOST: " + UPnPDevice.SsdpEndPoint + "\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: upnp:rootdevice\r\n\r\n";
                var bytes = Encoding.ASCII.GetBytes(message);
                client.Send(bytes, bytes.Length, UPnPDevice.SsdpEndPoint);
            }
            catch (Exception)
            {
                // stopped, or no network now: the next round searches again
            }
        }

        private void OnAnswer(IAsyncResult result)
        {
            var client = (UdpClient)result.AsyncState;
            IPEndPoint remote = null;
            byte[] bytes = null;
            try
            {
                bytes = client.EndReceive(result, ref remote);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
            }
            try
            {
                client.BeginReceive(OnAnswer, client);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            if (bytes == null)
                return;
            var location = Encoding.ASCII.GetString(bytes).Split(new[] { "\r\n" }, StringSplitOptions.None)
                .Where(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(9).Trim()).FirstOrDefault();
            Uri uri;
            if (location == null || !Uri.TryCreate(location, UriKind.Absolute, out uri))
                return;
            ThreadPool.QueueUserWorkItem(state => ReadDescription(uri));
        }

        private void ReadDescription(Uri location)
        {
            UPnPDevice device;
            try
            {
                using (var web = new WebClient())
                {
                    var root = XElement.Parse(web.DownloadString(location));
                    var element = root.Elements().FirstOrDefault(e => e.Name.LocalName == "device");
                    if (element == null)
                        return;
                    device = UPnPDevice.FromDescription(location, element);
                }
            }
            catch (Exception)
            {
                return; // a description that cannot be read is read again at the next answer
            }
            DeviceHandler handler;
            lock (_syncRoot)
            {
                if (_client == null || !_found.Add(device.UniqueDeviceName ?? location.ToString()))
                    return;
                handler = _onAddedDevice;
            }
            if (handler != null)
                handler(this, device);
        }
    }
}
