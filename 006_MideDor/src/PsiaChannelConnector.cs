/*
 * Finds the PSIA streaming channel for a requested stream type and makes sure it streams RTP over
 * TCP. LoadChannels fetches the device's channel list over HTTP with the connection credentials
 * and records each channel. It picks the first channel for the main stream or the second for the
 * extra one, then switches that channel's transport to RTP/TCP if needed. RtspPort and ChannelPath
 * expose the chosen channel, and ResetSelection drops it so the next load starts fresh. Every HTTP
 * failure comes back as a null document, which callers treat as an empty list or a failed switch.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

public class PsiaChannelConnector
{
    private const string ChannelsPath = "/PSIA/Streaming/channels";
    private const string CapabilitiesSuffix = "/capabilities";
    private const string RtpTcpTransport = "RTP/TCP";
    private const string TransportTypeXPath = "./psia:Transport/psia:Unicast/psia:rtpTransportType";
    private readonly List<PsiaChannelInfo> _channels;
    private readonly string _address;
    private readonly NetworkCredential _credential;
    /// <summary>
    /// Decides which channel LoadChannels picks: Main takes the first, Extra the second.
    /// </summary>
    private readonly StreamTypes _streamType;
    /// <summary>
    /// Null until LoadChannels selects a channel, and null again after ResetSelection; the two
    /// properties below fall back to defaults while it is null.
    /// </summary>
    private PsiaChannelInfo _selectedChannel;

    public int RtspPort
    {
        get
        {
            if (_selectedChannel == null)
            {
                Logger.LogError("{263ECAC3-D199-4D04-87CF-47A87828E973}");
                // Falls back to 554, the standard RTSP port, after logging an error.
                return 554;
            }
            return _selectedChannel.RtspPort;
        }
    }

    public string ChannelPath
    {
        get
        {
            if (_selectedChannel == null)
            {
                Logger.LogError("{1853AF9B-2FCF-42AC-B3A4-4C5545CD3D94}");
                return null;
            }
            return _selectedChannel.ChannelPath;
        }
    }

    public PsiaChannelConnector(ConnectionParameters conParams, StreamTypes selectedStreamType)
    {
        _address = conParams.Address;
        _credential = new NetworkCredential(conParams.Login, conParams.Password);
        _channels = new List<PsiaChannelInfo>();
        _streamType = selectedStreamType;
    }

    public void LoadChannels()
    {
        _channels.Clear();
        string channelsUrl = string.Format("http://{0}{1}", _address, "/PSIA/Streaming/channels");
        XmlDocument xmlDocument = GetXml(channelsUrl);
        if (xmlDocument == null)
        {
            // A failed GET leaves the list empty and returns without throwing and without changing
            // the selection.
            return;
        }
        XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
        // PSIA documents use a default namespace, so the root's namespace URI is bound to the psia
        // prefix. Without this binding, the XPath queries below would match nothing.
        xmlNamespaceManager.AddNamespace("psia", xmlDocument.DocumentElement.NamespaceURI);
        foreach (XmlElement xmlElement in xmlDocument.DocumentElement)
        {
            XmlNode idNode = xmlElement.SelectSingleNode("./psia:id", xmlNamespaceManager);
            XmlNode rtspPortNode = xmlElement.SelectSingleNode("./psia:Transport/psia:rtspPortNo", xmlNamespaceManager);
            // Each channel element is expected to carry id, rtspPortNo and rtpTransportType nodes,
            // and the port text must parse as an integer.
            int rtspPort = int.Parse(rtspPortNode.InnerText);
            PsiaChannelInfo channel = new PsiaChannelInfo
            {
                ChannelId = idNode.InnerText,
                RtspPort = rtspPort
            };
            // A channel with id 101 gets the path /PSIA/Streaming/channels/101. That path serves
            // both as the RTSP media path and as the base of the settings URLs.
            channel.ChannelPath = "/PSIA/Streaming/channels/" + channel.ChannelId;
            XmlNode transportTypeNode = xmlElement.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", xmlNamespaceManager);
            channel.TransportType = transportTypeNode.InnerText;
            _channels.Add(channel);
        }
        if (_channels.Count == 0)
        {
            throw new SubStreamException("На устройстве отсутствуют PSIA-каналы {24168108-077B-4C11-8770-C10DC8626905}");
        }
        if (_streamType == StreamTypes.Main)
        {
            _selectedChannel = _channels[0];
        }
        else if (_streamType == StreamTypes.Extra)
        {
            if (_channels.Count < 2)
            {
                throw new SubStreamException("Отсутствует PSIA-канал для альтернативного потока{6C472507-C447-4EE9-9746-606847EF13DF}}");
            }
            _selectedChannel = _channels[1];
        }
        // The chosen channel must end up on RTP/TCP. If the switch fails, loading aborts with
        // SubStreamException rather than streaming over another transport.
        if (!ConfigureTcpTransport(_selectedChannel))
        {
            throw new SubStreamException("Не удалось сконфигурировать RTP-транспорт PSIA-канала {462BD388-A997-44FD-B1A6-879028B16E2C}");
        }
    }

    public void ResetSelection()
    {
        _selectedChannel = null;
        _channels.Clear();
    }

    private XmlDocument PutXml(string url, XmlDocument settingsXml)
    {
        try
        {
            Logger.Log("Отправка PUT-запроса: XML с параметрами камеры");
            // Only the first returned line is parsed below, so the reply XML must arrive on that
            // line. Any exception here is logged, and the method returns null.
            string[] responseLines = HttpDeviceHelper.PutLines(_credential, url, settingsXml.OuterXml, "application/xml", System.Text.Encoding.UTF8);
            Logger.Log("Результат PUT-запроса: " + (responseLines != null ? string.Join(Environment.NewLine, responseLines) : null));
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(responseLines[0]);
            return xmlDocument;
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при отправке PUT-запроса: " + ex.Message);
        }
        return null;
    }

    private bool ConfigureTcpTransport(PsiaChannelInfo channel)
    {
        // A channel already on RTP/TCP needs no requests. The string comparison is ordinal and
        // case-sensitive.
        if (channel.TransportType.Equals("RTP/TCP"))
        {
            return true;
        }
        XmlDocument xmlDocument = GetXml(string.Format("http://{0}{1}{2}", _address, channel.ChannelPath, "/capabilities"));
        if (xmlDocument == null)
        {
            return false;
        }
        XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
        xmlNamespaceManager.AddNamespace("psia", xmlDocument.DocumentElement.NamespaceURI);
        XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", xmlNamespaceManager);
        XmlAttributeCollection attributes = xmlNode.Attributes;
        if (attributes.Count == 0)
        {
            return false;
        }
        // The capabilities node lists the allowed transports in its attributes. The switch goes
        // ahead only if some attribute value contains RTP/TCP.
        bool supportsRtpOverTcp = attributes.Cast<XmlAttribute>().Any((XmlAttribute attr) => attr.Value.Contains("RTP/TCP"));
        if (!supportsRtpOverTcp)
        {
            return false;
        }
        XmlDocument xmlDocument2 = GetXml(string.Format("http://{0}{1}", _address, channel.ChannelPath));
        if (xmlDocument2 == null)
        {
            return false;
        }
        // The current settings are read fresh, only the transport node is changed, and the whole
        // document is sent back by PUT to the same channel URL.
        xmlNode = xmlDocument2.DocumentElement.SelectSingleNode("./psia:Transport/psia:Unicast/psia:rtpTransportType", xmlNamespaceManager);
        xmlNode.InnerText = "RTP/TCP";
        XmlDocument xmlDocument3 = PutXml(string.Format("http://{0}{1}", _address, channel.ChannelPath), xmlDocument2);
        if (xmlDocument3 == null)
        {
            return false;
        }
        XmlNode xmlNode2 = xmlDocument3.DocumentElement.SelectSingleNode("./psia:statusString", xmlNamespaceManager);
        // Success requires the device's reply to carry a statusString of exactly OK.
        return xmlNode2 != null && xmlNode2.InnerText == "OK";
    }

    private XmlDocument GetXml(string url)
    {
        try
        {
            // The resolver carries the login and password so that XmlReader.Create can
            // authenticate when it fetches the URL.
            XmlUrlResolver xmlUrlResolver = new XmlUrlResolver
            {
                Credentials = _credential
            };
            XmlReaderSettings settings = new XmlReaderSettings
            {
                XmlResolver = xmlUrlResolver
            };
            XmlDocument result;
            using (XmlReader xmlReader = XmlReader.Create(url, settings))
            {
                Logger.Log("Получение XML с информацией о каналах PSIA устройства. GET-запрос: " + url);
                xmlReader.MoveToContent();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);
                xmlReader.Close();
                result = xmlDocument;
            }
            return result;
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при получение XML с информацией о каналах PSIA устройства: " + ex.Message);
        }
        return null;
    }
}
