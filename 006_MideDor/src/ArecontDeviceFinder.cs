/*
 * Finds cameras on the local network by broadcasting a fixed UDP payload to port 69 and turning
 * each reply into a DeviceInformation record. The base class drives the search. OnSearchStarting
 * prepares the socket and the target endpoint, and SendPayload then broadcasts the SearchPayload
 * bytes to that endpoint. ParseResponse is then handed each reply together with the endpoint of
 * the sender.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Gardalor.IpDevices.Discovery;

class ArecontDeviceFinder : UdpDeviceFinderBase
{
    #region private data

    IPEndPoint _targetEndPoint;
    private const int _agentListenPort = 69;        
	                                                                 
    #endregion

    #region UdpDeviceFinderBase overrides
    
    public override string GetName()
    {
        return "ArecontDeviceFinder{4C0F3BBB-CE3F-4978-B091-BD2F6639FE18}";
    }

    protected override string ServiceName { get
    {
        return "Ошибка при поиске устройств с помощью Arecont Device Finder {4C0F3BBB-CE3F-4978-B091-BD2F6639FE18}";
    } }

    protected override byte[] SearchPayload { get
    {
        return _agentData;
    } }

    private static readonly byte[] _agentData = 
    { 0x41, 0x72, 0x65, 0x63, 0x6F, 0x6E, 0x74, 0x5F, 0x56, 0x69, 0x73, 0x69, 0x6F, 0x6E, 0x2D, 0x41, 0x56, 0x32, 0x30, 0x30, 0x30, 0x01 };
    
    protected override void OnSearchStarting()
    {
        // The limited broadcast address reaches every host on the local segment, and the endpoint
        // is stored here because SendPayload reads it for each send.
        _targetEndPoint = new IPEndPoint(System.Net.IPAddress.Broadcast, _agentListenPort);

        udpClient = new UdpClient() { Client = { ReceiveTimeout = 15000, SendTimeout = 15000} };

        // Address reuse is switched on before Bind because the option only affects a socket that
        // is not yet bound, and binding to port 0 lets the system pick a free local port for
        // sending and receiving.
        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udpClient.ExclusiveAddressUse = false;
        udpClient.Client.Bind(new IPEndPoint(System.Net.IPAddress.Any, 0));            
    }

    protected override void SendPayload(byte[] req)
    {
        udpClient.Send(req, req.Length, _targetEndPoint);
    }

    protected override DeviceInformation ParseResponse(System.Net.IPEndPoint ep, byte[] agentData)
    {
        string model = null;
        try
        {
            // The whole reply is read as ASCII and used as the model name, so a zero-length reply
            // gives an empty string and falls back to "Unknown model" below.
            model = Encoding.ASCII.GetString(agentData);
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Не удалось выполнить парсинг ответа найденной камеры Arecont");
        }
        DeviceInformation info = new DeviceInformation() { IpAddress = ep.Address.ToString(), BrandName = "ARECONT", ModelName = (!String.IsNullOrEmpty(model)) ? model : "Unknown model" };
        return info;
    }
    #endregion
}
