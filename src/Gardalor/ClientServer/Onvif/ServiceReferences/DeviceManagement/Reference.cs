namespace Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum IPType {

        IPv4,

        IPv6,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum ScopeDefinition {

        Fixed,

        Configurable,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum NetworkHostType {

        IPv4,

        IPv6,

        DNS,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum SetDateTimeType {

        Manual,

        NTP,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum IPAddressFilterType {

        Allow,

        Deny,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum SystemLogType {

        System,

        Access,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum IPv6DHCPConfiguration {

        Auto,

        Stateful,

        Stateless,

        Off,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum NetworkProtocolType {

        HTTP,

        HTTPS,

        RTSP,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum RelayMode {

        Monostable,

        Bistable,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum RelayIdleState {

        closed,

        open,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum RelayLogicalState {

        active,

        inactive,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum UserLevel {

        Administrator,

        Operator,

        User,

        Anonymous,

        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum ImageStabilizationMode {

        OFF,

        ON,

        AUTO,

        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum WhiteBalanceMode {

        AUTO,

        MANUAL,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum WideDynamicMode {

        OFF,

        ON,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum IrCutFilterMode {

        ON,

        OFF,

        AUTO,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum PTZPresetTourOperation {

        Start,

        Stop,

        Pause,

        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.AlarusSerializableAttribute()]
    public enum OSDType {

        Text,

        Image,

        Extended,
    }
}
