/*
 * Maps the ONVIF MetadataStream root element for XmlSerializer: an Event child element in the
 * ONVIF schema namespace, plus a namespace declaration.
 */
namespace CameraStreaming {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlRootAttribute(ElementName="MetadataStream", Namespace="http://www.onvif.org/ver10/schema")]
    public class MetadataStream {
        
        private V8B2PSxH0G3QgFVUr36D eventField;
        
        private string schemaNamespaceField;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Event", Namespace="http://www.onvif.org/ver10/schema")]
        public V8B2PSxH0G3QgFVUr36D Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        /// <summary>
        /// Bound to the reserved xmlns namespace, so its value is written as the xmlns:tt
        /// declaration on the root element rather than as an ordinary attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="tt", Namespace="http://www.w3.org/2000/xmlns/")]
        public string SchemaNamespace {
            get {
                return this.schemaNamespaceField;
            }
            set {
                this.schemaNamespaceField = value;
            }
        }
    }
}
