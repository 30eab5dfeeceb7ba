/*
 * Finds cameras on the local network by UDP multicast. StartListening opens a client on a local
 * port and joins a multicast group. SendProbe sends the fixed probe packet to the group, and
 * ParseResponse turns each reply into device information. StartListening must run before
 * SendProbe, since it sets both the client and the destination endpoint.
 */
using Gardalor.IpDevices.Discovery;
using Basic.Design.RealTimePreview.Operations;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Contracts;
using Basic.IpDevices.Discovery;
using Basic.IpDevices.Discovery.Contracts;
using Basic.Mef;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

class OptimusDeviceFinder : DeviceFinderCore
{

    private const int _resPort = 3000;
    private const int _clPort = 6001;
    static readonly IPAddress multicast_address = IPAddress.Parse("234.56.78.9");
    private const string multicast_addressStr = "234.56.78.9";
    private IPEndPoint localEP;

    public override string Name => "OptimusIP P-Series Device Finder";

    protected override void StartListening()
    {
        // Destination for every probe: the group address with port 3000, used by SendProbe.
        localEP = new IPEndPoint(multicast_address, _resPort);
        udpResivingClient = UdpClientFactory.GetUdpClient(null, _clPort, false, true, false, false);
        udpResivingClient.JoinMulticastGroup(IPAddress.Parse(multicast_addressStr));
    }

    protected override Gardalor.IpDevices.Discovery.DeviceInformation ParseResponse(IPEndPoint ipEndPoint, byte[] dgram)
    {

        string recieved_data = Encoding.ASCII.GetString(dgram);

       
      
        Regex regex = new Regex(@"\b(?:\d{1,3}\.){3}\d{1,3}\b", RegexOptions.IgnoreCase);
        var match = regex.Match(recieved_data);
        // A reply counts as a device only if its ASCII text contains a dotted four-number pattern.
        // The reported address comes from the sender's endpoint, and returning null drops the
        // datagram.
        if (match.Success)
        {
            var deviceInfo = new Gardalor.IpDevices.Discovery.DeviceInformation()
            {
                IpAddress = ipEndPoint.Address.ToString(),
                BrandName = "Optimus",
                ModelName = "IP-P0xx.x",
            };

            return deviceInfo;
        }
        return null;

    }

    protected override byte[] GetProbePacket()
    {
        return new byte[] { 190, 190, 229, 229, 0, 0, 0, 0, 30, 0, 73, 80, 9, 73, 80, 9, 78, 69, 87, 77, 52, 86, 48, 48, 9, 67, 77, 68, 9, 83, 69, 69, 75, 78, 86, 83, 83, 10, 10, 10 };
    }

    protected override string GetErrorMessage() => "Ошибка при поиске OptimusIP P-Series";

    protected override void SendProbe(byte[] serachDataBytes)
    {
        UdpSender.SendTo(udpResivingClient, serachDataBytes, serachDataBytes.Length, localEP);
    }
    
}
