/*
 * Sends mobile push notifications to a remote web service over HTTP and fetches that service's
 * list of inactive devices. MobilePushWebRequestSender builds the endpoint URL from a base address
 * and the device OS. It then asks MobilePushXmlBuilder for an XML body describing the device and
 * its messages, and POSTs that body as UTF-8. The builder turns one device record and a message
 * sequence into a single XML document whose root element depends on the OS. Both web calls catch
 * and log every exception, so callers get no failure signal beyond an empty string from
 * GetInactiveDevices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Gardalor;
using System.Linq;
using Gardalor.MobilePush;
using System.Xml;

public class MobilePushWebRequestSender
{
    private const string MobilePushSendPath = "send/";
    private const string MobilePushUrl = "https://mobilepush.example/";
    private const int WebRequestTimeout = 15000;
    private const string MobilePushDeviceInactivePath = "inactivedevices/";
    /// <summary>
    /// A non-empty service address from the debug parameters overrides the built-in URL; the choice
    /// is fixed for the object's lifetime.
    /// </summary>
    private readonly string _baseServiceUrl;

    public MobilePushWebRequestSender()
    {
        string serviceUrlFromDebugParams = DebugParams.Instance.DebugMobilePushParams.WebServiceAddress;
        _baseServiceUrl = !string.IsNullOrEmpty(serviceUrlFromDebugParams)
            ? serviceUrlFromDebugParams
            : MobilePushUrl;
        LoggerFactory.FromString("MobilePush").LogInfo(string.Format("MobilePushWebRequestSender. MobilePushUrl = {0}",
            _baseServiceUrl));
    }

    public void SendMessages(MobilePushDeviceInfo deviceInfo, IEnumerable<MobilePushMessage> messages,
        string serverId, string brandName)
    {
        try
        {
            // The URL is base plus "send/" plus an OS suffix; a base ending in "/" with an Android
            // device gives ".../send/android".
            string fullUrlPath = _baseServiceUrl + MobilePushSendPath;
            fullUrlPath = AdjustUrlByOs(deviceInfo.MobileOs, fullUrlPath);

            var messageSender = new MobilePushXmlBuilder(serverId, brandName, deviceInfo, messages);
            string data = messageSender.ToXmlString();
            // An empty body means no request is made at all.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var url = new Uri(fullUrlPath);
            var webRequest = (HttpWebRequest) WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/xml";
            webRequest.Timeout = WebRequestTimeout;
            webRequest.Accept = "application/xml";
            // ContentLength must be the UTF-8 byte count rather than the string length, because
            // non-ASCII characters in names or text take several bytes each.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            webRequest.ContentLength = bytes.Length;
            using (var requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
            }

            // The response body is not read; closing it releases the connection. An error status
            // makes GetResponse throw WebException, which the catch below logs.
            webRequest.GetResponse().Close();
            // Count enumerates messages a second time, after the XML builder has already walked
            // the sequence.
            LoggerFactory.FromString("MobilePush")
                .LogInfo(string.Format("{0} уведомлений отправлено на устройство с идентификатором: {1}",
                    messages.Count(), deviceInfo.Token));
        }
        catch (Exception ex)
        {
            LoggerFactory.FromString("MobilePush").LogException(ex,
                string.Format("can't send mobile push to {0}", _baseServiceUrl));
        }
    }

    public string GetInactiveDevices(MobilePushOs mobileOs)
    {
        try
        {
            string url = GetDeviceInactiveUrlPath(mobileOs);
            var request = (HttpWebRequest) WebRequest.Create(new Uri(url));
            request.Method = "GET";
            request.Timeout = WebRequestTimeout;
            // A timeout or error status throws instead, reaching the catch, which also ends in an
            // empty string.
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                if (response == null)
                {
                    return string.Empty;
                }

                var stream = response.GetResponseStream();
                var streamReader = new StreamReader(stream);
                return streamReader.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.FromString("MobilePush").LogException(ex, "can't get inactive devices");
        }

        return string.Empty;
    }

    private static string AdjustUrlByOs(MobilePushOs mobileOs, string url)
    {
        // OS values not listed here leave the URL unchanged.
        switch (mobileOs)
        {
            case MobilePushOs.IOS:
            case MobilePushOs.IOSDebug:
                url += "ios";
                break;
            case MobilePushOs.Android:
                url += "android";
                break;
        }

        return url;
    }

    private static string GetBrandUrl(string baseUrl, string brand, string osType)
    {
        return string.Format("{0}?ostype={1}&brand={2}", baseUrl, osType, brand);
    }

    private string GetDeviceInactiveUrlPath(MobilePushOs mobileOs)
    {
        string fullUrlPath = _baseServiceUrl + MobilePushDeviceInactivePath;
        fullUrlPath = AdjustUrlByOs(mobileOs, fullUrlPath);
        // IOSDebug gives ".../inactivedevices/ios?ostype=debug&brand=SampleBrand"; every other OS
        // uses ostype=release.
        fullUrlPath = GetBrandUrl(fullUrlPath, "SampleBrand", mobileOs == MobilePushOs.IOSDebug ? "debug" : "release");

        return fullUrlPath;
    }
}

public class MobilePushXmlBuilder
{
    private readonly IEnumerable<Gardalor.MobilePush.MobilePushMessage> _messages;
    private readonly string _serverId;
    private readonly string _brandName;
    private readonly MobilePushDeviceInfo _deviceInfo;

    private const string MessagesNodeTag = "Messages";
    private const string MessageNodeTag = "Message";
    private const string MessageTextNodeTag = "MessageText";
    private const string InitiatorNameNodeTag = "InitiatorName";
    private const string ChannelIdNodeTag = "ChannelId";
    private const string EventTypeNodeTag = "EventType";
    private const string ChannelNameNodeTag = "ChannelName";
    private const string DateTimeNodeTag = "DateTime";
    /// <summary>
    /// AddMessageItem applies these caps to every message whatever the device OS.
    /// </summary>
    private const int AppleMaxMessageLength = 172;
    private const int AppleMaxNameLength = 20;
    private const int AndroidMaxNameLength = 20;
    private const string RequestAppleNodeTag = "requestAppleParameter";
    private const string RequestAndroidNodeTag = "requestAndroidParameter";
    private const string TokenNodeTag = "Token";
    private const string DeviceIdNodeTag = "DeviceId";
    private const string ServerIdNodeTag = "ServerId";
    private const string BrandNodeTag = "BrandName";
    private const string OsTypePNodeTag = "OsType";
    private const string DebugBuildName = "debug";
    private const string ReleaseBuildName = "release";

    public MobilePushXmlBuilder(string serverId, string brandName, MobilePushDeviceInfo deviceInfo,
        IEnumerable<Gardalor.MobilePush.MobilePushMessage> messages)
    {
        _messages = messages;
        _serverId = serverId;
        _brandName = brandName;
        _deviceInfo = deviceInfo;
    }

    public string ToXmlString()
    {
        // OuterXml serializes the document with no XML declaration, since none is added.
        return CreateMessanges(_deviceInfo, _serverId, _messages).OuterXml;
    }

    private void AddXmlNode(string nodeName, string nodeText, XmlDocument xmlDocument, XmlNode parentNode)
    {
        var node = xmlDocument.CreateElement(nodeName);
        // InnerText escapes characters such as < and &, so values are stored as text and not
        // parsed as markup.
        node.InnerText = nodeText;

        parentNode.AppendChild(node);
    }

    private void AddMessageItem(Gardalor.MobilePush.MobilePushMessage mobilePushMessage,
        XmlDocument xmlDocument, XmlNode messageNode)
    {
        AddXmlNode(InitiatorNameNodeTag, mobilePushMessage.InitiatorName, xmlDocument, messageNode);
        AddXmlNode(EventTypeNodeTag, mobilePushMessage.EventType, xmlDocument, messageNode);
        AddXmlNode(ServerIdNodeTag, mobilePushMessage.ServerId, xmlDocument, messageNode);
        AddXmlNode(ChannelIdNodeTag, mobilePushMessage.ChannelId, xmlDocument, messageNode);

        // Over-long values are cut to one character below the cap, so a 25-character name becomes
        // 19 characters. The cut value is written back into the caller's message object, and all
        // three values must be non-null for these Length checks.
        if (mobilePushMessage.InitiatorName.Length > AppleMaxNameLength)
        {
            mobilePushMessage.InitiatorName =
                mobilePushMessage.InitiatorName.Substring(0, AppleMaxNameLength - 1);
        }

        if (mobilePushMessage.ChannelName.Length > AppleMaxNameLength)
        {
            mobilePushMessage.ChannelName =
                mobilePushMessage.ChannelName.Substring(0, AppleMaxNameLength - 1);
        }

        if (mobilePushMessage.MessageToSend.Length > AppleMaxMessageLength)
        {
            mobilePushMessage.MessageToSend =
                mobilePushMessage.MessageToSend.Substring(0, AppleMaxMessageLength - 1);
        }

        AddXmlNode(MessageTextNodeTag, mobilePushMessage.MessageToSend, xmlDocument, messageNode);
        AddXmlNode(ChannelNameNodeTag, mobilePushMessage.ChannelName, xmlDocument, messageNode);
        // ToBinary packs the ticks and DateTimeKind into one Int64, sent as its decimal string;
        // DateTime.FromBinary reverses it.
        AddXmlNode(DateTimeNodeTag, mobilePushMessage.DateTime.ToBinary().ToString(), xmlDocument, messageNode);
    }

    private XmlDocument CreateMessanges(MobilePushDeviceInfo mobilePushDeviceInfo, string serverId,
        IEnumerable<Gardalor.MobilePush.MobilePushMessage> mobilePushMessages)
    {
        var xmlDocument = new XmlDocument();
        var requestRootNodeTag = string.Empty;
        string osType = ReleaseBuildName;
        // IOS and Android each pick a root tag, and IOSDebug also switches OsType to debug. Any
        // other OS leaves the tag empty, which makes CreateElement throw ArgumentException, and
        // SendMessages catches and logs it.
        switch (mobilePushDeviceInfo.MobileOs)
        {
            case MobilePushOs.IOS:
                requestRootNodeTag = RequestAppleNodeTag;
                break;
            case MobilePushOs.IOSDebug:
                osType = DebugBuildName;
                requestRootNodeTag = RequestAppleNodeTag;
                break;
            case MobilePushOs.Android:
                requestRootNodeTag = RequestAndroidNodeTag;
                break;
        }

        var requestRoot = xmlDocument.CreateElement(requestRootNodeTag);
        xmlDocument.AppendChild(requestRoot);

        // Device fields come before the Messages element. ServerId here is the argument, while
        // each Message carries the ServerId taken from its message.
        AddXmlNode(TokenNodeTag, mobilePushDeviceInfo.Token, xmlDocument, requestRoot);
        AddXmlNode(DeviceIdNodeTag, mobilePushDeviceInfo.DeviceId, xmlDocument, requestRoot);
        AddXmlNode(ServerIdNodeTag, serverId, xmlDocument, requestRoot);
        AddXmlNode(BrandNodeTag, _brandName, xmlDocument, requestRoot);
        AddXmlNode(OsTypePNodeTag, osType, xmlDocument, requestRoot);

        var messagesNode = xmlDocument.CreateElement(MessagesNodeTag);

        foreach (var message in mobilePushMessages)
        {
            var messageNodeItem = xmlDocument.CreateElement(MessageNodeTag);
            AddMessageItem(message, xmlDocument, messageNodeItem);
            // An empty sequence still produces an empty Messages element.
            messagesNode.AppendChild(messageNodeItem);
        }

        requestRoot.AppendChild(messagesNode);
        return xmlDocument;
    }
}
