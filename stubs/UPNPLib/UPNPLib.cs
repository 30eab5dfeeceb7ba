// Stands in for the Windows UPnP COM library (upnp.dll, interop UPNPLib): UPnPDeviceFinder and UPnPDevice, searching by SSDP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UPNPLib
{
    /// <summary>
    /// A device found by UPnPDeviceFinder, read from its description document.
    /// </summary>
    public interface UPnPDevice
    {
        string PresentationURL { get; }
        string Description { get; }
        string FriendlyName { get; }
        bool HasChildren { get; }
        bool IsRootDevice { get; }
        string ManufacturerName { get; }
        string ManufacturerURL { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string ModelURL { get; }
        string SerialNumber { get; }
        string Type { get; }
        string UniqueDeviceName { get; }
    }

    /// <summary>
    /// Asynchronous SSDP search: StartAsyncFind sends an M-SEARCH for the given target, reads the description
    /// document of every device that answers and hands it to the callback (DeviceAdded), then SearchComplete.
    /// </summary>
    public class UPnPDeviceFinder
    {
        /// <summary>
        /// Where the M-SEARCH goes: the SSDP multicast group.
        /// </summary>
        public static IPEndPoint SearchEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private const int MaxWaitSeconds = 3;

        private readonly Dictionary<int, Find> _finds = new Dictionary<int, Find>();
        private int _lastHandle;

        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, IUPnPDeviceFinderCallback pCallback)
        {
            lock (_finds)
            {
                _finds.Add(++_lastHandle, new Find(_lastHandle, bstrTypeURI, pCallback));
                return _lastHandle;
            }
        }

        public void StartAsyncFind(int lFindData)
        {
            Find find;
            lock (_finds)
                find = _finds[lFindData];
            new Thread(find.Run) { IsBackground = true, Name = "UPnPDeviceFinder" }.Start();
        }

        public void CancelAsyncFind(int lFindData)
        {
            Find find;
            lock (_finds)
            {
                if (!_finds.TryGetValue(lFindData, out find))
                    return;
                _finds.Remove(lFindData);
            }
            find.Cancel();
        }

        private class Find
        {
            private readonly int _handle;
            private readonly string _target;
            private readonly IUPnPDeviceFinderCallback _callback;
            private readonly UdpClient _client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            private volatile bool _canceled;

            public Find(int handle, string target, IUPnPDeviceFinderCallback callback)
            {
                _handle = handle;
                _target = target;
                _callback = callback;
            }

            public void Cancel()
            {
                _canceled = true;
                _client.Close();
            }

            public void Run()
            {
                HashSet<string> locations = new HashSet<string>();
                try
                {
                    byte[] request = Encoding.ASCII.GetBytes(
                        "M-SEARCH * HTTP/1.1\r\n" +
                        "HOST: 239.255.255.250:1900\r\n" +
                        "MAN: \"ssdp:discover\"\r\n" +
                        "MX: " + MaxWaitSeconds + "\r\n" +
                        "ST: " + _target + "\r\n\r\n");
                    _client.Send(request, request.Length, SearchEndPoint);
                    DateTime end = DateTime.UtcNow.AddSeconds(MaxWaitSeconds + 1);
                    while (!_canceled && DateTime.UtcNow < end)
                    {
                        _client.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                        IPEndPoint from = null;
                        string location = GetHeader(Encoding.ASCII.GetString(_client.Receive(ref from)), "LOCATION");
                        if (location == null || !locations.Add(location))
                            continue;
                        UPnPDevice device;
                        try
                        {
                            device = new DescribedDevice(location);
                        }
                        catch (Exception)
                        {
                            // A device whose description cannot be read is not reported.
                            continue;
                        }
                        if (!_canceled)
                            _callback.DeviceAdded(_handle, device);
                    }
                }
                catch (SocketException)
                {
                    // Receive timed out, or the find was canceled.
                }
                catch (ObjectDisposedException)
                {
                }
                if (!_canceled)
                    _callback.SearchComplete(_handle);
            }

            private static string GetHeader(string response, string name)
            {
                foreach (string line in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(colon + 1).Trim();
                }
                return null;
            }
        }

        /// <summary>
        /// The root device of a description document (urn:schemas-upnp-org:device-1-0).
        /// </summary>
        private class DescribedDevice : UPnPDevice, IUPnPDeviceDocumentAccess
        {
            private readonly string _location;
            private readonly XElement _device;
            private readonly XNamespace _ns;

            public DescribedDevice(string location)
            {
                _location = location;
                using (WebClient client = new WebClient())
                {
                    XElement root = XDocument.Parse(client.DownloadString(location)).Root;
                    _ns = root.Name.Namespace;
                    _device = root.Element(_ns + "device");
                }
            }

            private string Get(string name)
            {
                XElement element = _device.Element(_ns + name);
                return element == null ? null : element.Value.Trim();
            }

            public string GetDocumentURL() { return _location; }

            public string PresentationURL { get { return Get("presentationURL"); } }
            public string Description { get { return Get("modelDescription"); } }
            public string FriendlyName { get { return Get("friendlyName"); } }
            public bool HasChildren { get { return _device.Element(_ns + "deviceList") != null; } }
            public bool IsRootDevice { get { return true; } }
            public string ManufacturerName { get { return Get("manufacturer"); } }
            public string ManufacturerURL { get { return Get("manufacturerURL"); } }
            public string ModelName { get { return Get("modelName"); } }
            public string ModelNumber { get { return Get("modelNumber"); } }
            public string ModelURL { get { return Get("modelURL"); } }
            public string SerialNumber { get { return Get("serialNumber"); } }
            public string Type { get { return Get("deviceType"); } }
            public string UniqueDeviceName { get { return Get("UDN"); } }
        }
    }
}
