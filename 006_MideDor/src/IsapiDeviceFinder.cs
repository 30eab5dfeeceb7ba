/*
 * Finds devices by sending an XML probe over UDP multicast to port 37020 and reading XML replies.
 * OnSearchStarting opens a client on a port the OS picks, SendPayload sends SearchPayload to the
 * fixed group, and ParseResponse turns each reply into a DeviceInformation or null.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Gardalor.IpDevices.Discovery;

internal class IsapiDeviceFinder : UdpDeviceFinderBase
{
    private const int DiscoveryPort = 37020;

    private const string FinderName = "iRus ISAPI Device Finder";
    private readonly string name = FinderName;
    /// <summary>
    /// ServiceName hands this text to the base class.
    /// </summary>
    private readonly string errorMessage = string.Format("Error while searching for devices using {0}", FinderName);

    private readonly int listenPort = DiscoveryPort;
    private readonly string multicastAddress = "239.255.255.250";

    public override string GetName()
    {
        return name;
    }

    protected override byte[] SearchPayload
    {
        get {
        // Each read builds a new probe with a fresh Guid in Uuid, so every search sends a
        // different identifier.
        var data = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                   string.Format("<Probe><Uuid>{0}</Uuid><Types>inquiry</Types></Probe>", Guid.NewGuid());

        return Encoding.UTF8.GetBytes(data); }
    }

    protected override string ServiceName
    {
        get { return errorMessage; }
    }

    private int GetListenPort()
    {
        return listenPort;
    }

    private string GetMulticastAddress()
    {
        return multicastAddress;
    }

    protected override void OnSearchStarting()
    {
        udpClient = new System.Net.Sockets.UdpClient(0);
    }

    protected override void SendPayload(byte[] payload)
    {
        udpClient.Send(payload, payload.Length, new IPEndPoint(IPAddress.Parse(GetMulticastAddress()), GetListenPort()));
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
    {
        var result = Encoding.UTF8.GetString(data);

        // XDocument.Parse throws on a reply that isn't well-formed XML, and that exception leaves
        // this method.
        var document = XDocument.Parse(result);
        if (document.Root == null)
        {
            return null;
        }

        // Lookups use the root's default namespace, so child elements in that namespace are found.
        var defaultNamespace = document.Root.GetDefaultNamespace();

        var descriptionElement = document.Root.Element(defaultNamespace + "DeviceDescription");
        if (descriptionElement == null)
        {
            return null;
        }

        var deviceDescription = descriptionElement.Value;

        var addressElement = document.Root.Element(defaultNamespace + "IPv4Address");

        var hasHostParameter = addressElement != null &&
                               addressElement.Value != string.Empty;

        // The address from the reply wins; an absent or empty IPv4Address falls back to the
        // sender's address.
        var host = hasHostParameter ? addressElement.Value : endPoint.Address.ToString();

        return new DeviceInformation
        {
            ModelName = deviceDescription,
            SupportsOnvif = true,
            IpAddress = host
        };
    }
}
