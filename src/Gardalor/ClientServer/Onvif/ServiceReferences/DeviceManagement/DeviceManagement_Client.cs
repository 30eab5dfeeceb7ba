using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement
{
    [Serializable]
    [GardalorSerializableAttribute]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CapabilitiesExtension2
    {
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Namespace = "http://www.onvif.org/ver10/schema", Order = 0)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class AnalyticsDeviceExtension
    {
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Order = 0)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class AnalyticsDeviceCapabilities
    {
        private string xAddrField;

        private bool ruleSupportField;

        private bool ruleSupportFieldSpecified;

        private AnalyticsDeviceExtension extensionField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool RuleSupport
        {
            get
            {
                return ruleSupportField;
            }
            set
            {
                ruleSupportField = value;
            }
        }

        [XmlIgnore]
        public bool RuleSupportSpecified
        {
            get
            {
                return ruleSupportFieldSpecified;
            }
            set
            {
                ruleSupportFieldSpecified = value;
            }
        }

        [XmlElement(Order = 2)]
        public AnalyticsDeviceExtension Extension
        {
            get
            {
                return extensionField;
            }
            set
            {
                extensionField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ReceiverCapabilities
    {
        private string xAddrField;

        private bool rTP_MulticastField;

        private bool rTP_TCPField;

        private bool rTP_RTSP_TCPField;

        private int supportedReceiversField;

        private int maximumRTSPURILengthField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool RTP_Multicast
        {
            get
            {
                return rTP_MulticastField;
            }
            set
            {
                rTP_MulticastField = value;
            }
        }

        [XmlElement(Order = 2)]
        public bool RTP_TCP
        {
            get
            {
                return rTP_TCPField;
            }
            set
            {
                rTP_TCPField = value;
            }
        }

        [XmlElement(Order = 3)]
        public bool RTP_RTSP_TCP
        {
            get
            {
                return rTP_RTSP_TCPField;
            }
            set
            {
                rTP_RTSP_TCPField = value;
            }
        }

        [XmlElement(Order = 4)]
        public int SupportedReceivers
        {
            get
            {
                return supportedReceiversField;
            }
            set
            {
                supportedReceiversField = value;
            }
        }

        [XmlElement(Order = 5)]
        public int MaximumRTSPURILength
        {
            get
            {
                return maximumRTSPURILengthField;
            }
            set
            {
                maximumRTSPURILengthField = value;
            }
        }

        [XmlAnyElement(Order = 6)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ReplayCapabilities
    {
        private string xAddrField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlAnyElement(Order = 1)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class SearchCapabilities
    {
        private string xAddrField;

        private bool metadataSearchField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool MetadataSearch
        {
            get
            {
                return metadataSearchField;
            }
            set
            {
                metadataSearchField = value;
            }
        }

        [XmlAnyElement(Order = 2)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class RecordingCapabilities
    {
        private string xAddrField;

        private bool receiverSourceField;

        private bool mediaProfileSourceField;

        private bool dynamicRecordingsField;

        private bool dynamicTracksField;

        private int maxStringLengthField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool ReceiverSource
        {
            get
            {
                return receiverSourceField;
            }
            set
            {
                receiverSourceField = value;
            }
        }

        [XmlElement(Order = 2)]
        public bool MediaProfileSource
        {
            get
            {
                return mediaProfileSourceField;
            }
            set
            {
                mediaProfileSourceField = value;
            }
        }

        [XmlElement(Order = 3)]
        public bool DynamicRecordings
        {
            get
            {
                return dynamicRecordingsField;
            }
            set
            {
                dynamicRecordingsField = value;
            }
        }

        [XmlElement(Order = 4)]
        public bool DynamicTracks
        {
            get
            {
                return dynamicTracksField;
            }
            set
            {
                dynamicTracksField = value;
            }
        }

        [XmlElement(Order = 5)]
        public int MaxStringLength
        {
            get
            {
                return maxStringLengthField;
            }
            set
            {
                maxStringLengthField = value;
            }
        }

        [XmlAnyElement(Order = 6)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DisplayCapabilities
    {
        private string xAddrField;

        private bool fixedLayoutField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool FixedLayout
        {
            get
            {
                return fixedLayoutField;
            }
            set
            {
                fixedLayoutField = value;
            }
        }

        [XmlAnyElement(Order = 2)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DeviceIOCapabilities
    {
        private string xAddrField;

        private int videoSourcesField;

        private int videoOutputsField;

        private int audioSourcesField;

        private int audioOutputsField;

        private int relayOutputsField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public int VideoSources
        {
            get
            {
                return videoSourcesField;
            }
            set
            {
                videoSourcesField = value;
            }
        }

        [XmlElement(Order = 2)]
        public int VideoOutputs
        {
            get
            {
                return videoOutputsField;
            }
            set
            {
                videoOutputsField = value;
            }
        }

        [XmlElement(Order = 3)]
        public int AudioSources
        {
            get
            {
                return audioSourcesField;
            }
            set
            {
                audioSourcesField = value;
            }
        }

        [XmlElement(Order = 4)]
        public int AudioOutputs
        {
            get
            {
                return audioOutputsField;
            }
            set
            {
                audioOutputsField = value;
            }
        }

        [XmlElement(Order = 5)]
        public int RelayOutputs
        {
            get
            {
                return relayOutputsField;
            }
            set
            {
                relayOutputsField = value;
            }
        }

        [XmlAnyElement(Order = 6)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CapabilitiesExtension
    {
        private System.Xml.XmlElement[] anyField;

        private DeviceIOCapabilities deviceIOField;

        private DisplayCapabilities displayField;

        private RecordingCapabilities recordingField;

        private SearchCapabilities searchField;

        private ReplayCapabilities replayField;

        private ReceiverCapabilities receiverField;

        private AnalyticsDeviceCapabilities analyticsDeviceField;

        private CapabilitiesExtension2 extensionsField;

        [XmlAnyElement(Order = 0)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlElement(Order = 1)]
        public DeviceIOCapabilities DeviceIO
        {
            get
            {
                return deviceIOField;
            }
            set
            {
                deviceIOField = value;
            }
        }

        [XmlElement(Order = 2)]
        public DisplayCapabilities Display
        {
            get
            {
                return displayField;
            }
            set
            {
                displayField = value;
            }
        }

        [XmlElement(Order = 3)]
        public RecordingCapabilities Recording
        {
            get
            {
                return recordingField;
            }
            set
            {
                recordingField = value;
            }
        }

        [XmlElement(Order = 4)]
        public SearchCapabilities Search
        {
            get
            {
                return searchField;
            }
            set
            {
                searchField = value;
            }
        }

        [XmlElement(Order = 5)]
        public ReplayCapabilities Replay
        {
            get
            {
                return replayField;
            }
            set
            {
                replayField = value;
            }
        }

        [XmlElement(Order = 6)]
        public ReceiverCapabilities Receiver
        {
            get
            {
                return receiverField;
            }
            set
            {
                receiverField = value;
            }
        }

        [XmlElement(Order = 7)]
        public AnalyticsDeviceCapabilities AnalyticsDevice
        {
            get
            {
                return analyticsDeviceField;
            }
            set
            {
                analyticsDeviceField = value;
            }
        }

        [XmlElement(Order = 8)]
        public CapabilitiesExtension2 Extensions
        {
            get
            {
                return extensionsField;
            }
            set
            {
                extensionsField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class PTZCapabilities
    {
        private string xAddrField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlAnyElement(Order = 1)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ProfileCapabilities
    {
        private int maximumNumberOfProfilesField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(Order = 0)]
        public int MaximumNumberOfProfiles
        {
            get
            {
                return maximumNumberOfProfilesField;
            }
            set
            {
                maximumNumberOfProfilesField = value;
            }
        }

        [XmlAnyElement(Order = 1)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class MediaCapabilitiesExtension
    {
        private ProfileCapabilities profileCapabilitiesField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(Order = 0)]
        public ProfileCapabilities ProfileCapabilities
        {
            get
            {
                return profileCapabilitiesField;
            }
            set
            {
                profileCapabilitiesField = value;
            }
        }

        [XmlAnyElement(Namespace = "http://www.onvif.org/ver10/schema", Order = 1)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class RealTimeStreamingCapabilitiesExtension
    {
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Order = 0)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class RealTimeStreamingCapabilities
    {
        private bool rTPMulticastField;

        private bool rTPMulticastFieldSpecified;

        private bool rTP_TCPField;

        private bool rTP_TCPFieldSpecified;

        private bool rTP_RTSP_TCPField;

        private bool rTP_RTSP_TCPFieldSpecified;

        private RealTimeStreamingCapabilitiesExtension extensionField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(Order = 0)]
        public bool RTPMulticast
        {
            get
            {
                return rTPMulticastField;
            }
            set
            {
                rTPMulticastField = value;
            }
        }

        [XmlIgnore]
        public bool RTPMulticastSpecified
        {
            get
            {
                return rTPMulticastFieldSpecified;
            }
            set
            {
                rTPMulticastFieldSpecified = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool RTP_TCP
        {
            get
            {
                return rTP_TCPField;
            }
            set
            {
                rTP_TCPField = value;
            }
        }

        [XmlIgnore]
        public bool RTP_TCPSpecified
        {
            get
            {
                return rTP_TCPFieldSpecified;
            }
            set
            {
                rTP_TCPFieldSpecified = value;
            }
        }

        [XmlElement(Order = 2)]
        public bool RTP_RTSP_TCP
        {
            get
            {
                return rTP_RTSP_TCPField;
            }
            set
            {
                rTP_RTSP_TCPField = value;
            }
        }

        [XmlIgnore]
        public bool RTP_RTSP_TCPSpecified
        {
            get
            {
                return rTP_RTSP_TCPFieldSpecified;
            }
            set
            {
                rTP_RTSP_TCPFieldSpecified = value;
            }
        }

        [XmlElement(Order = 3)]
        public RealTimeStreamingCapabilitiesExtension Extension
        {
            get
            {
                return extensionField;
            }
            set
            {
                extensionField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class MediaCapabilities
    {
        private string xAddrField;

        private RealTimeStreamingCapabilities streamingCapabilitiesField;

        private System.Xml.XmlElement[] anyField;

        private MediaCapabilitiesExtension extensionField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public RealTimeStreamingCapabilities StreamingCapabilities
        {
            get
            {
                return streamingCapabilitiesField;
            }
            set
            {
                streamingCapabilitiesField = value;
            }
        }

        [XmlAnyElement(Order = 2)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlElement(Order = 3)]
        public MediaCapabilitiesExtension Extension
        {
            get
            {
                return extensionField;
            }
            set
            {
                extensionField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ImagingCapabilities
    {
        private string xAddrField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class EventCapabilities
    {
        private string xAddrField;

        private bool wSSubscriptionPolicySupportField;

        private bool wSPullPointSupportField;

        private bool wSPausableSubscriptionManagerInterfaceSupportField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [XmlElement(DataType = "anyURI", Order = 0)]
        public string XAddr
        {
            get
            {
                return xAddrField;
            }
            set
            {
                xAddrField = value;
            }
        }

        [XmlElement(Order = 1)]
        public bool WSSubscriptionPolicySupport
        {
            get
            {
                return wSSubscriptionPolicySupportField;
            }
            set
            {
                wSSubscriptionPolicySupportField = value;
            }
        }

        [XmlElement(Order = 2)]
        public bool WSPullPointSupport
        {
            get
            {
                return wSPullPointSupportField;
            }
            set
            {
                wSPullPointSupportField = value;
            }
        }

        [XmlElement(Order = 3)]
        public bool WSPausableSubscriptionManagerInterfaceSupport
        {
            get
            {
                return wSPausableSubscriptionManagerInterfaceSupportField;
            }
            set
            {
                wSPausableSubscriptionManagerInterfaceSupportField = value;
            }
        }

        [XmlAnyElement(Order = 4)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return anyAttrField;
            }
            set
            {
                anyAttrField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DeviceCapabilitiesExtension
    {
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement(Order = 0)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }
    }

    [Serializable]
    [GardalorSerializableAttribute]
    [GeneratedCode("svcutil", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class SecurityCapabilitiesExtension2
    {
        private bool dot1XField;

        private int[] supportedEAPMethodField;

        private bool remoteUserHandlingField;

        private System.Xml.XmlElement[] anyField;

        [XmlElement(Order = 0)]
        public bool Dot1X
        {
            get
            {
                return dot1XField;
            }
            set
            {
                dot1XField = value;
            }
        }

        [XmlElement("SupportedEAPMethod", Order = 1)]
        public int[] SupportedEAPMethod
        {
            get
            {
                return supportedEAPMethodField;
            }
            set
            {
                supportedEAPMethodField = value;
            }
        }

        [XmlElement(Order = 2)]
        public bool RemoteUserHandling
        {
            get
            {
                return remoteUserHandlingField;
            }
            set
            {
                remoteUserHandlingField = value;
            }
        }

        [XmlAnyElement(Namespace = "http://www.onvif.org/ver10/schema", Order = 3)]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }
    }
}
