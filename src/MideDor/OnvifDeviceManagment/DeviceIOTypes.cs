namespace MideDor.OnvifDeviceManagment {
    using System.Xml.Serialization;
    
    // The ONVIF schema types (http://www.onvif.org/ver10/schema) that the device management messages carry.
    
    /// <summary>A relay output of the device: its token and settings.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RelayOutput {
        
        public RelayOutputSettings Properties;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token;
    }
    
    /// <summary>How a relay output switches; sent back whole when its mode is changed.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RelayOutputSettings {
        
        public RelayMode Mode;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
        public string DelayTime;
        
        public RelayIdleState IdleState;
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class CertificateStatus {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string CertificateID;
        
        public bool Status;
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class BinaryData {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/2005/05/xmlmime")]
        public string contentType;
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class CertificateWithPrivateKey {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string CertificateID;
        
        public BinaryData Certificate;
        
        public BinaryData PrivateKey;
    }
}
