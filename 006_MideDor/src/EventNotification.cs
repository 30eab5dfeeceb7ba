/*
 * XML Event element holding the WS-Notification NotificationMessage entries in order.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "Event")]
public class MetadataEventNotification
{
    [XmlElement(ElementName = "NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public NotificationMessage[] NotificationMessages { get; set; }
}
