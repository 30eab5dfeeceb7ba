/*
 * Serializes one device and its messages into a single XML push request. The root element is
 * picked by the device's OS. It holds the device token, the push server id, a fixed brand name and
 * a release/debug flag, followed by one Message element per message. ToXml builds a new document
 * on each call from the values the constructor captured. Message lengths are cut while writing,
 * which changes the message objects that were passed in.
 */
using System.Collections.Generic;
using System.Xml;
using Gardalor.MobilePush;

/// <summary>
/// Класс, отвечающий за сериализацию сообщения в Xml
/// </summary>
public class PushRequestXmlBuilder {
    private const string TokenTagName = "Token";
    private const string ServerIdTagName = "ServerId";
    private const string MessagesTagName = "Messages";
    private const string MessageTagName = "Message";
    private const string MessageTextTagName = "MessageText";
    private const string InitiatorNameTagName = "InitiatorName";
    private const string ChannelIdTagName = "ChannelId";
    private const string EventTypeTagName = "EventType";
    private const string ChannelNameTagName = "ChannelName";
    private const string DateTimeTagName = "DateTime";
    /// <summary>
    /// These limits are checked in AppendMessageNode, and a longer value is cut with Substring(0,
    /// limit - 1). For example, a 200-character text becomes 171 characters.
    /// </summary>
    private const int MessageMaxLength = 172;
    private const int InitiatorMaxLength = 20;
    private const int ChannelMaxLength = 20;
    private const string AppleRequestTagName = "requestAppleParameter";
    private const string GoogleRequestTagName = "requestAndroidParameter";
    private const string AppNameTagName = "BrandName";
    private const string OsTypeTagName = "OsType";
    private const string DebugTypeName = "debug";
    private const string ReleaseTypeName = "release";
    /// <summary>
    /// Enumerated once per ToXml call, so a lazy sequence is re-evaluated each time.
    /// </summary>
    private readonly IEnumerable<MobilePushMessage> _mobilePushMessages;

    private readonly string _mobilePushServerId;

    private readonly MobilePushDeviceInfo _storedDeviceInfo;

    public PushRequestXmlBuilder(string mobilePushServerId, MobilePushDeviceInfo storedDeviceInfo,
        IEnumerable<MobilePushMessage> mobilePushMessages) {
        _mobilePushMessages = mobilePushMessages;
        _mobilePushServerId = mobilePushServerId;
        _storedDeviceInfo = storedDeviceInfo;
    }

    /// <summary>
    /// No XmlDeclaration node is added, so OuterXml starts directly with the root element.
    /// </summary>
    public string ToXml() {
        return ConvertToXmlDocument(_storedDeviceInfo, _mobilePushServerId, _mobilePushMessages).OuterXml;
    }

    private void AddProperty(string name, string value, XmlDocument xmlDocument, XmlNode messageNode) {
        var xmlElement = xmlDocument.CreateElement(name);
        // InnerText escapes characters such as < and &, so a value becomes text content and cannot
        // add elements.
        xmlElement.InnerText = value;
        messageNode.AppendChild(xmlElement);
    }

    private void AppendMessageNode(MobilePushMessage mobilePushMessage, XmlDocument xmlDocument, XmlNode messageNode) {
        AddProperty(InitiatorNameTagName, mobilePushMessage.InitiatorName, xmlDocument, messageNode);
        AddProperty(EventTypeTagName, mobilePushMessage.EventType, xmlDocument, messageNode);
        AddProperty(ServerIdTagName, mobilePushMessage.ServerId, xmlDocument, messageNode);
        AddProperty(ChannelIdTagName, mobilePushMessage.ChannelId, xmlDocument, messageNode);
        // The truncation assigns back to the message, so callers see the shortened ChannelName and
        // MessageToSend after the build.
        if(mobilePushMessage.InitiatorName.Length > InitiatorMaxLength) {
            mobilePushMessage.InitiatorName = mobilePushMessage.InitiatorName.Substring(0, InitiatorMaxLength - 1);
        }

        if(mobilePushMessage.ChannelName.Length > ChannelMaxLength) {
            mobilePushMessage.ChannelName = mobilePushMessage.ChannelName.Substring(0, ChannelMaxLength - 1);
        }

        if(mobilePushMessage.MessageToSend.Length > MessageMaxLength) {
            mobilePushMessage.MessageToSend = mobilePushMessage.MessageToSend.Substring(0, MessageMaxLength - 1);
        }

        AddProperty(MessageTextTagName, mobilePushMessage.MessageToSend, xmlDocument, messageNode);
        AddProperty(ChannelNameTagName, mobilePushMessage.ChannelName, xmlDocument, messageNode);
        // ToBinary packs the ticks and the DateTimeKind into one long, written as a decimal
        // string. DateTime.FromBinary turns that value back into the same DateTime.
        AddProperty(DateTimeTagName, mobilePushMessage.DateTime.ToBinary().ToString(), xmlDocument, messageNode);
    }

    private XmlDocument ConvertToXmlDocument(MobilePushDeviceInfo deviceInfo, string mobilePushServerId,
        IEnumerable<MobilePushMessage> messages) {
        var xmlDocument = new XmlDocument();
        var requestTagName = string.Empty;
        var osType = ReleaseTypeName;
        // Apple and AppleDebug share the Apple root name and differ only in OsType, while Android
        // has its own root name. Any other value leaves the root name empty and OsType set to
        // release.
        switch(deviceInfo.MobileOs) {
            case MobilePushOs.Apple:
                requestTagName = AppleRequestTagName;
                break;
            case MobilePushOs.AppleDebug:
                osType = DebugTypeName;
                requestTagName = AppleRequestTagName;
                break;
            case MobilePushOs.Android:
                requestTagName = GoogleRequestTagName;
                break;
        }

        var xmlElement = xmlDocument.CreateElement(requestTagName);
        xmlDocument.AppendChild(xmlElement);
        // The header children come in fixed order: Token, ServerId, BrandName, OsType, then the
        // Messages element.
        AddProperty(TokenTagName, deviceInfo.Token, xmlDocument, xmlElement);
        AddProperty(ServerIdTagName, mobilePushServerId, xmlDocument, xmlElement);
        AddProperty(AppNameTagName, "Macroscop", xmlDocument, xmlElement);
        AddProperty(OsTypeTagName, osType, xmlDocument, xmlElement);
        var messagesElement = xmlDocument.CreateElement(MessagesTagName);

        // An empty message sequence still produces an empty Messages element.
        foreach(var mobilePushMessage in messages) {
            var messageElement = xmlDocument.CreateElement(MessageTagName);
            AppendMessageNode(mobilePushMessage, xmlDocument, messageElement);
            messagesElement.AppendChild(messageElement);
        }

        xmlElement.AppendChild(messagesElement);

        return xmlDocument;
    }
}
