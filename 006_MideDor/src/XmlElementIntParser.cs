/*
 * Reads a channel number for the connection base class from an attribute of the first descendant
 * channel element.
 */
using System.Linq;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;

internal class XmlElementIntParser : ConnectionDeviceBase
{
    public XmlElementIntParser(ConnectionParameters parameters)
        : base(parameters)
    {
    }

    protected override bool TryGetChannelNumber(XElement element, XNamespace ns, out int channelNumber)
    {
        channelNumber = 0;
        XElement channelElement = element.Descendants(ns + ChannelElementName).FirstOrDefault();
        XAttribute channelAttribute = channelElement?.Attribute(ChannelAttributeName);
        // A missing element, a missing attribute or non-integer text returns false with
        // channelNumber left at 0.
        bool parsed = channelAttribute != null && int.TryParse(channelAttribute.Value, out channelNumber);
        return parsed;
    }
}
