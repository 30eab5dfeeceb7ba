/*
 * Finds devices by sending an XML inquiry probe to a UDP multicast group and turning each XML
 * reply into a DeviceInformation. The overrides supply DeviceFinderBase2 with the probe bytes,
 * port, multicast address, error text and a Client. ParseDeviceInformation turns a reply and its
 * sender endpoint into a result.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Xml;
using System.Xml.Linq;

using Gardalor.IpDevices.Discovery;


internal class IsapiDeviceFinder : DeviceFinderBase2
{
    public override string GetName() { return _friendlyName; }

    protected override byte[] BuildProbeMessage()
    {
        // Each probe carries a newly generated Uuid.
        string data = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            $"<Probe><Uuid>{Guid.NewGuid()}</Uuid><Types>inquiry</Types></Probe>";
        return Encoding.UTF8.GetBytes(data);
    }

    protected override String GetSearchErrorMessage() { return _searchErrorMessage; }

    protected override Int32 GetPort() { return _port; }

    protected override String GetMulticastAddress() { return _multicastAddress; }


    protected override void ConfigureDiscovery() 
    {
#pragma warning disable 0618
        Client = DiscoverySettingsFactory.Create(null, DiscoveryPort, false, true, false, true);
#pragma warning restore 0618
    }

    protected override DeviceInformation ParseDeviceInformation(IPEndPoint remoteEndPoint, byte[] data)
    {
        string response = Encoding.UTF8.GetString(data);

        XDocument document;
        // DTDs are prohibited and no resolver is set, so a reply containing a DOCTYPE makes Load
        // throw instead of being processed. Malformed XML also throws out of this method.
        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (XmlReader reader = XmlReader.Create(new StringReader(response), settings))
        {
            document = XDocument.Load(reader);
        }

        if (document.Root == null)
            return null;

        // Names are looked up in the root's default namespace, so replies that declare xmlns on
        // the root still match. Only direct children of the root are searched.
        XNamespace ns = document.Root.GetDefaultNamespace();
        XElement descriptionElement = document.Root.Element(ns + "DeviceDescription");
        if (descriptionElement == null)
            return null;

        string modelName = descriptionElement.Value;
        XElement addressElement = document.Root.Element(ns + "IPv4Address");
        bool hasAddress = addressElement != null && addressElement.Value != string.Empty;
        // A missing or empty IPv4Address falls back to the datagram's sender address.
        string ipAddress = hasAddress ? addressElement.Value : remoteEndPoint.Address.ToString();

        return new DeviceInformation
        {
            ModelName = modelName,
            SupportsOnvif = true,
            IpAddress = ipAddress
        };
    }

    private const int DiscoveryPort = 37020;
    private const string FinderName = "iRus ISAPI Device Finder";

    private readonly string _friendlyName = FinderName;

    private readonly string _searchErrorMessage = String.Format("Error while searching for devices using {0}", FinderName);


    private readonly Int32 _port = 37020;
    private readonly String _multicastAddress = "239.255.255.250";
}
