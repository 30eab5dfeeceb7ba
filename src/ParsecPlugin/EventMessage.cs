/*
 * Describes the XML shape of an ONVIF event message so it can be deserialized: Source and Data
 * elements of attribute configuration type, plus a UtcTime attribute. The type only holds data,
 * and EventNotification fills it from a pulled message.
 */
using ParsecPlugin.Onvif.EventsCoreService;
using SimpleItemList = ParsecPlugin.Onvif.EventsCoreService.AttributeConfiguration;

namespace ParsecPlugin
{
    using System.Xml.Serialization;
    /// <summary>
    /// The root name must match the incoming element, because EventNotification deserializes the
    /// message's OuterXml into this type.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Message")]
    public class OnvifEventMessage // renamed: Parsec.EventMessage, the integration service's event, holds the name in ParsecPlugin.cs
    {
        private SimpleItemList _source;

        private SimpleItemList _data;

        /// <summary>
        /// The time is kept as the raw attribute string, with no date parsing here.
        /// </summary>
        private string _utcTime;

        [System.Xml.Serialization.XmlElementAttribute("Source", ElementName = "Source")]
        public SimpleItemList Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Data", ElementName = "Data")]
        public SimpleItemList Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UtcTime")]
        public string UtcTime
        {
            get
            {
                return _utcTime;
            }
            set
            {
                _utcTime = value;
            }
        }
    }
}
