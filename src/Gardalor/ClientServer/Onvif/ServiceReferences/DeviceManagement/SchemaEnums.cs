using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement
{
    [Serializable]
    [GardalorSerializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum AutoFocusMode
    {
        AUTO = 0,
        MANUAL = 1
    }

    [Serializable]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [GardalorSerializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    public enum BacklightCompensationMode
    {
        OFF = 0,
        ON = 1
    }

    [Serializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [GardalorSerializable]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory
    {
        All = 0,
        Analytics = 1,
        Device = 2,
        Events = 3,
        Imaging = 4,
        Media = 5,
        PTZ = 6
    }

    [Serializable]
    [GardalorSerializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum DigitalIdleState
    {
        closed = 0,
        open = 1
    }

    [Serializable]
    [GardalorSerializable]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    public enum DiscoveryMode
    {
        Discoverable = 0,
        NonDiscoverable = 1
    }

    [Serializable]
    [GardalorSerializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum Dot11AuthAndMangementSuite
    {
        None = 0,
        Dot1X = 1,
        PSK = 2,
        Extended = 3
    }

    [Serializable]
    [GardalorSerializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum Dot11Cipher
    {
        CCMP = 0,
        TKIP = 1,
        Any = 2,
        Extended = 3
    }

    [Serializable]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [GardalorSerializable]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum Dot11SecurityMode
    {
        None = 0,
        WEP = 1,
        PSK = 2,
        Dot1X = 3,
        Extended = 4
    }

    [Serializable]
    [GardalorSerializable]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    public enum Dot11SignalStrength
    {
        None = 0,

        [XmlEnum("Very Bad")]
        VeryBad = 1,

        Bad = 2,

        Good = 3,

        [XmlEnum("Very Good")]
        VeryGood = 4,

        Extended = 5
    }
}
