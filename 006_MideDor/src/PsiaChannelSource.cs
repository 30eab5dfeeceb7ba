/*
 * Discovers a device's PSIA streaming channels over HTTP and prepares the one that matches the
 * requested stream type. LoadChannels fetches the channel list XML and turns each child element
 * into a PsiaChannel. It takes the first channel for Main or the second for Alternate, then calls
 * ConfigureRtpTransport. That method reads the channel's capabilities and PUTs back an edited
 * channel document to switch the channel to RTP over TCP. RtspPort and ChannelPath report on the
 * chosen channel, so they only carry real values after LoadChannels succeeds and before Release.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Linq;
using MacroscopSDK;
using Basic.Device;
using Basic.Device.Ptz;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using Basic.Connection;
using Basic.Security;
using Basic.Polytask;
using Basic.Tools;
using Basic.Tools.Serialization;
using System.Drawing.Imaging;
using System.ServiceModel;
using System.ServiceModel.Description;
using Gardalor;
using Gardalor.IpDevices.PTZ;

public class PsiaChannelSource {
    private const string ChannelsPath = "/PSIA/Streaming/channels";

    private const string CapabilitiesSuffix = "/capabilities";

    private const string RtpOverTcp = "RTP/TCP";

    private const string RtpOverUdp = "RTP/UDP";

    public List<PsiaChannel> Channels;

    private string address;

    private NetworkCredential credential;

    private StreamTypes streamType;

    private PsiaChannel currentChannel;

    /// <summary>
    /// When no channel has been chosen yet, this logs an error and returns port 554 instead of
    /// throwing.
    /// </summary>
    public int RtspPort {
        get {
            if(currentChannel == null) {
                ErrorLogger.LogError("{263ECAC3-D199-4D04-87CF-47A87828E973}");
                return 554;
            }
            return currentChannel.RtspPort;
        }
    }

    /// <summary>
    /// Returns null, not an empty path, when no channel has been chosen, so callers must check for
    /// null.
    /// </summary>
    public string ChannelPath {
        get {
            if(currentChannel == null) {
                ErrorLogger.LogError("{1853AF9B-2FCF-42AC-B3A4-4C5545CD3D94}");
                return null;
            }
            return currentChannel.Path;
        }
    }

    public PsiaChannelSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.StreamTypes selectedStreamType) {
        address = conParams.Address;
        credential = new NetworkCredential(conParams.Login, conParams.Password);
        Channels = new List<PsiaChannel>();
        streamType = selectedStreamType;
    }

    private XmlDocument GetXml(string url) {
        try {
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = credential;
            XmlReaderSettings settings = new XmlReaderSettings();
            // The resolver carries the credentials so XmlReader.Create can fetch the URL with
            // them. The document's own resolver is set to null so Load does not follow external
            // references.
            settings.XmlResolver = resolver;
            XmlDocument document;

            using (XmlReader reader = XmlReader.Create(url, settings)) { ErrorLogger.LogMessage("Получение XML с информацией о каналах PSIA устройства. GET-запрос: " + url); reader.MoveToContent(); document = new XmlDocument(); document.XmlResolver = null; document.Load(reader); reader.Close(); }

            return document;
        }
        catch(Exception ex) {
            ErrorLogger.LogMessage("Ошибка при получение XML с информацией о каналах PSIA устройства: " + ex.Message);
            return null;
        }
    }

    public void LoadChannels() {
        Channels.Clear();
        string url = string.Format("http://{0}{1}", address, ChannelsPath);
        XmlDocument document = GetXml(url);
        // A failed fetch returns quietly with Channels empty and no exception, unlike the
        // empty-list case below, which throws.
        if(document == null)
            return;
        XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
        // XPath 1.0 has no default namespace, so the root element's namespace is bound to the
        // prefix psia for every query. This works whatever namespace URI the device uses.
        namespaces.AddNamespace("psia", document.DocumentElement.NamespaceURI);

        foreach(XmlElement element in document.DocumentElement) {
            PsiaChannel channel = new PsiaChannel();
            // If a child element lacks id, rtspPortNo or rtpTransportType, SelectSingleNode
            // returns null and the loop throws. A non-numeric port makes int.Parse throw.
            channel.Id = element.SelectSingleNode("./psia:id", namespaces).InnerText;
            channel.RtspPort = int.Parse(element.SelectSingleNode("./psia:Transport/psia:rtspPortNo", namespaces).InnerText);
            // For id "1" the path is "/PSIA/Streaming/channels/1", which starts with the same
            // prefix as ChannelsPath.
            channel.Path = "/PSIA/Streaming/channels/" + channel.Id;
            channel.RtpTransportType = element.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", namespaces).InnerText;
            Channels.Add(channel);
        }

        if(Channels.Count == 0) { throw new SubStreamException("На устройстве отсутствуют PSIA-каналы {24168108-077B-4C11-8770-C10DC8626905}"); }

        // The order of channels in the device's list decides the mapping: index 0 is the main
        // stream and index 1 is the alternate.
        if(streamType == StreamTypes.Main) {
            currentChannel = Channels[0];
        }
        else if(streamType == StreamTypes.Alternate) {
            if(Channels.Count < 2) { throw new SubStreamException("Отсутствует PSIA-канал для альтернативного потока{6C472507-C447-4EE9-9746-606847EF13DF}}"); }
            currentChannel = Channels[1];
        }

        if(!ConfigureRtpTransport(currentChannel)) { throw new SubStreamException("Не удалось сконфигурировать RTP-транспорт PSIA-канала {462BD388-A997-44FD-B1A6-879028B16E2C}"); }
    }

    /// <summary>
    /// Channels becomes null here, so LoadChannels cannot be run again on this instance afterwards.
    /// </summary>
    public void Release() {
        currentChannel = null;
        Channels.Clear();
        Channels = null;
    }

    private XmlDocument PutXml(string url, XmlDocument document) {
        try {
            ErrorLogger.LogMessage("Отправка PUT-запроса: XML с параметрами камеры");
            string[] result = HttpHelper.Put(credential, url, document.OuterXml, Encoding.UTF8, "application/xml"); ErrorLogger.LogMessage("Результат PUT-запроса: " + string.Join(Environment.NewLine, result));
            XmlDocument response = new XmlDocument();
            response.XmlResolver = null;
            response.LoadXml(result[0]);
            return response;
        }
        catch(Exception ex) {
            ErrorLogger.LogMessage("Ошибка при отправке PUT-запроса: " + ex.Message);
            return null;
        }
    }

    public bool ConfigureRtpTransport(PsiaChannel channel) {
        // A channel that already uses RTP/TCP needs no change, so no request is sent.
        if(channel.RtpTransportType.Equals(RtpOverTcp)) return true;
        XmlDocument capabilities = GetXml(string.Format("http://{0}{1}{2}", address, channel.Path, CapabilitiesSuffix));
        if(capabilities == null) return false;
        XmlNamespaceManager namespaces = new XmlNamespaceManager(capabilities.NameTable);
        namespaces.AddNamespace("psia", capabilities.DocumentElement.NamespaceURI);
        // The namespaces manager is built from the capabilities document but is also used on the
        // channel and response documents below, so all three must share the same namespace URI.
        XmlNode transportTypeNode = capabilities.DocumentElement.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", namespaces);
        if(transportTypeNode == null) return false;
        XmlAttributeCollection attributes = transportTypeNode.Attributes;

        if(attributes.Count == 0) return false;

        bool tcpSupported = false;

        // Contains matches a substring, so an attribute value that lists several types, such as
        // "RTP/UDP,RTP/TCP", counts as TCP support.
        foreach(XmlAttribute attribute in attributes) {
            if(attribute.Value.Contains(RtpOverTcp)) {
                tcpSupported = true;
                break;
            }
        }

        if(tcpSupported) {
            XmlDocument channelDocument = GetXml(string.Format("http://{0}{1}", address, channel.Path));
            if(channelDocument == null) return false;
            channelDocument.DocumentElement.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", namespaces).InnerText = RtpOverTcp;
            XmlDocument response = PutXml(string.Format("http://{0}{1}", address, channel.Path), channelDocument);

            // Success needs both a parsed response and a statusString of exactly "OK". A response
            // without a statusString element makes this line throw.
            if(response != null && response.DocumentElement.SelectSingleNode("./psia:statusString", namespaces).InnerText == "OK")
                return true;
            else return false;
        }
        else return false;
    }
}
