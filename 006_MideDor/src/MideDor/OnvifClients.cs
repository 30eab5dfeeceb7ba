using System.ServiceModel;
using System.ServiceModel.Channels;

// The ONVIF clients OnvifClientFactory (ClientFactory.cs) creates: WCF clients over the contracts 081's ONVIF server
// implements (device, media, events), and, for the services no source holds a contract of (PTZ, imaging, recording
// control, recording search, replay), the service's port type with the operations their callers call.
namespace MideDor.OnvifDeviceManagment
{
    using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

    internal class DeviceClient : ClientBase<IDevice>
    {
        public DeviceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>The manufacturer, the rest of the device's information in the out parameters.</summary>
        public string GetDeviceInformation(out string model, out string firmwareVersion, out string serialNumber, out string hardwareId)
        {
            var response = Channel.GetDeviceInformation(new GetDeviceInformationRequest());
            model = response.Model;
            firmwareVersion = response.FirmwareVersion;
            serialNumber = response.SerialNumber;
            hardwareId = response.HardwareId;
            return response.Manufacturer;
        }

        public Scope[] GetScopes()
        {
            return Channel.GetScopes(new GetScopesRequest()).Scopes;
        }

        public SystemDateTime GetSystemDateAndTime()
        {
            return Channel.GetSystemDateAndTime();
        }

        /// <summary>The device's capabilities of the categories asked (ONVIF's Category elements, the callers' enum and the
        /// contract's list the same categories in one order; none asked: all).</summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Capabilities GetCapabilities(CapabilityCategory[] categories)
        {
            return Channel.GetCapabilities(new GetCapabilitiesRequest { Category = categories == null ? null : System.Array.ConvertAll(categories, c => (Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CapabilityCategory)c) }).Capabilities;
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayOutput[] GetRelayOutputs()
        {
            return Channel.GetRelayOutputs(new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetRelayOutputsRequest()).RelayOutputs;
        }

        public void SetRelayOutputState(string relayOutputToken, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayLogicalState logicalState)
        {
            Channel.SetRelayOutputState(relayOutputToken, logicalState);
        }

        public void SetRelayOutputSettings(string relayOutputToken, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayOutputSettings properties)
        {
            Channel.SetRelayOutputSettings(relayOutputToken, properties);
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Service[] GetServices(bool includeCapability)
        {
            return Channel.GetServices(new GetServicesRequest { IncludeCapability = includeCapability }).Service;
        }

        /// <summary>The device's services (072's DeviceServiceResolver reads their namespaces and addresses).</summary>
        public System.Threading.Tasks.Task<GetServicesResponse> GetServicesAsync(bool includeCapability)
        {
            return System.Threading.Tasks.Task.Run(() => Channel.GetServices(new GetServicesRequest { IncludeCapability = includeCapability }));
        }
    }
}

namespace MideDor.OnvifMedia
{
    using Gardalor.ClientServer.Onvif.ServiceReferences.Media;
    using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

    internal class MediaClient : ClientBase<Gardalor.ClientServer.Onvif.ServiceReferences.Media.IMedia>
    {
        public MediaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoSource[] GetVideoSources()
        {
            return Channel.GetVideoSources(new Gardalor.ClientServer.Onvif.ServiceReferences.Media.GetVideoSourcesRequest()).VideoSources;
        }

        public Profile[] GetProfiles()
        {
            return Channel.GetProfiles(new GetProfilesRequest()).Profiles;
        }

        public Profile CreateProfile(string name, string token)
        {
            return Channel.CreateProfile(name, token);
        }

        public void AddVideoSourceConfiguration(string profileToken, string configurationToken)
        {
            Channel.AddVideoSourceConfiguration(profileToken, configurationToken);
        }

        public void AddVideoEncoderConfiguration(string profileToken, string configurationToken)
        {
            Channel.AddVideoEncoderConfiguration(profileToken, configurationToken);
        }

        public void AddPTZConfiguration(string profileToken, string configurationToken)
        {
            Channel.AddPTZConfiguration(profileToken, configurationToken);
        }

        public void AddAudioSourceConfiguration(string profileToken, string configurationToken)
        {
            Channel.AddAudioSourceConfiguration(profileToken, configurationToken);
        }

        public void AddAudioEncoderConfiguration(string profileToken, string configurationToken)
        {
            Channel.AddAudioEncoderConfiguration(profileToken, configurationToken);
        }

        public VideoSourceConfiguration[] GetVideoSourceConfigurations()
        {
            return Channel.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest()).Configurations;
        }

        public VideoEncoderConfiguration[] GetVideoEncoderConfigurations()
        {
            return Channel.GetVideoEncoderConfigurations(new GetVideoEncoderConfigurationsRequest()).Configurations;
        }

        public AudioSourceConfiguration[] GetAudioSourceConfigurations()
        {
            return Channel.GetAudioSourceConfigurations(new GetAudioSourceConfigurationsRequest()).Configurations;
        }

        public AudioEncoderConfiguration[] GetCompatibleAudioEncoderConfigurations(string profileToken)
        {
            return Channel.GetCompatibleAudioEncoderConfigurations(new GetCompatibleAudioEncoderConfigurationsRequest { ProfileToken = profileToken }).Configurations;
        }

        public VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string configurationToken, string profileToken)
        {
            return Channel.GetVideoEncoderConfigurationOptions(configurationToken, profileToken);
        }

        public void SetVideoEncoderConfiguration(VideoEncoderConfiguration configuration, bool forcePersistence)
        {
            Channel.SetVideoEncoderConfiguration(configuration, forcePersistence);
        }

        public MediaUri GetStreamUri(StreamSetup streamSetup, string profileToken)
        {
            return Channel.GetStreamUri(streamSetup, profileToken);
        }
    }
}

namespace MideDor.OnvifEvents
{
    using Gardalor.ClientServer.Onvif.ServiceReferences.Event;

    internal class EventPortTypeClient : ClientBase<IEventPortType>
    {
        public EventPortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public CreatePullPointSubscriptionResponse CreatePullPointSubscription(CreatePullPointSubscriptionRequest request)
        {
            return Channel.CreatePullPointSubscription(request);
        }
    }

    // 081's IPullPointSubscription gives PullMessages as a Task (as its server side takes it); Mono's WCF client hands
    // back no Task for such an operation, so the client takes the same operation (same actions) synchronously.
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/events/wsdl", Name = "PullPointSubscription")]
    internal interface IPullPointSubscriptionClient
    {
        [OperationContract(Action = "http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest",
            ReplyAction = "http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse"), XmlSerializerFormat]
        PullMessagesResponse PullMessages(PullMessagesRequest request);
    }

    internal class PullPointSubscriptionClient : ClientBase<IPullPointSubscriptionClient>
    {
        public PullPointSubscriptionClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public PullMessagesResponse PullMessages(PullMessagesRequest request)
        {
            return Channel.PullMessages(request);
        }
    }

    internal class SubscriptionManagerClient : ClientBase<ISubscriptionManager>
    {
        public SubscriptionManagerClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public UnsubscribeResponse1 Unsubscribe(UnsubscribeRequest request)
        {
            return Channel.Unsubscribe(request);
        }
    }
}

namespace MideDor.OnvifPtz
{
    using System.Xml.Serialization;

    [ServiceContract(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Name = "PTZ")]
    internal interface PTZ
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfigurations", ReplyAction = "*"), XmlSerializerFormat]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfiguration", ReplyAction = "*"), XmlSerializerFormat]
        [return: MessageParameter(Name = "PTZConfiguration")]
        PTZConfiguration GetConfiguration(string PTZConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction = "*"), XmlSerializerFormat]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction = "*"), XmlSerializerFormat]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GotoHomePosition", ReplyAction = "*"), XmlSerializerFormat]
        void GotoHomePosition(string ProfileToken, PTZSpeed Speed);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction = "*"), XmlSerializerFormat]
        void ContinuousMove(string ProfileToken, PTZSpeed Velocity, [XmlElement(DataType = "duration")] string Timeout);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/Stop", ReplyAction = "*"), XmlSerializerFormat]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);
    }

    internal class PTZClient : ClientBase<PTZ>
    {
        public PTZClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>The camera's PTZ configurations (OnvifCapabilityProbe counts them).</summary>
        public PTZConfiguration[] GetConfigurations()
        {
            return Channel.GetConfigurations(new GetConfigurationsRequest()).PTZConfiguration;
        }

        public PTZConfiguration GetConfiguration(string ptzConfigurationToken)
        {
            return Channel.GetConfiguration(ptzConfigurationToken);
        }

        public PTZPreset[] GetPresets(string profileToken)
        {
            return Channel.GetPresets(new GetPresetsRequest { ProfileToken = profileToken }).Preset;
        }

        public void GotoPreset(string profileToken, string presetToken, PTZSpeed speed)
        {
            Channel.GotoPreset(profileToken, presetToken, speed);
        }

        public void GotoHomePosition(string profileToken, PTZSpeed speed)
        {
            Channel.GotoHomePosition(profileToken, speed);
        }

        /// <summary>A null timeout is left out of the request (the camera's own default then applies).</summary>
        public void ContinuousMove(string profileToken, PTZSpeed velocity, string timeout)
        {
            Channel.ContinuousMove(profileToken, velocity, timeout);
        }

        public void Stop(string profileToken, bool panTilt, bool zoom)
        {
            Channel.Stop(profileToken, panTilt, zoom);
        }
    }

    [MessageContract(WrapperName = "GetConfigurations", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    internal class GetConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    internal class GetConfigurationsResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0), XmlElement("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    [MessageContract(WrapperName = "GetPresets", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    internal class GetPresetsRequest
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetPresetsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    internal class GetPresetsResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0), XmlElement("Preset")]
        public PTZPreset[] Preset;
    }

    /// <summary>A PTZ configuration of the schema (tt): its token, the default velocity spaces, speed and timeout
    /// (OnvifPtzFrameProvider's members; OnvifCapabilityProbe only counts them).</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZConfiguration
    {
        public string Name { get; set; }
        [XmlElement(DataType = "anyURI")] public string DefaultContinuousPanTiltVelocitySpace { get; set; }
        [XmlElement(DataType = "anyURI")] public string DefaultContinuousZoomVelocitySpace { get; set; }
        public PTZSpeed DefaultPTZSpeed { get; set; }
        [XmlElement(DataType = "duration")] public string DefaultPTZTimeout { get; set; }
        [XmlAttribute] public string token { get; set; }
    }

    /// <summary>An ONVIF PTZ preset (tt:PTZPreset): its token and name.</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZPreset
    {
        public string Name { get; set; }
        [XmlAttribute] public string token { get; set; }
    }

    /// <summary>tt:PTZSpeed: a pan/tilt and a zoom velocity (either may be left out).</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Vector2D
    {
        [XmlAttribute] public float x { get; set; }
        [XmlAttribute] public float y { get; set; }
        [XmlAttribute(DataType = "anyURI")] public string space { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Vector1D
    {
        [XmlAttribute] public float x { get; set; }
        [XmlAttribute(DataType = "anyURI")] public string space { get; set; }
    }
}

namespace MideDor.OnvifImaging
{
    using System.Xml.Serialization;

    [ServiceContract(Namespace = "http://www.onvif.org/ver20/imaging/wsdl", Name = "ImagingPort")]
    internal interface ImagingPort
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/GetImagingSettings", ReplyAction = "*"), XmlSerializerFormat]
        [return: MessageParameter(Name = "ImagingSettings")]
        ImagingSettings20 GetImagingSettings(string VideoSourceToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/SetImagingSettings", ReplyAction = "*"), XmlSerializerFormat]
        void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence);

        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/GetMoveOptions", ReplyAction = "*"), XmlSerializerFormat]
        [return: MessageParameter(Name = "MoveOptions")]
        MoveOptions20 GetMoveOptions(string VideoSourceToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/Move", ReplyAction = "*"), XmlSerializerFormat]
        void Move(string VideoSourceToken, FocusMove Focus);

        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/Stop", ReplyAction = "*"), XmlSerializerFormat]
        void Stop(string VideoSourceToken);
    }

    internal class ImagingPortClient : ClientBase<ImagingPort>
    {
        public ImagingPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ImagingSettings20 GetImagingSettings(string videoSourceToken)
        {
            return Channel.GetImagingSettings(videoSourceToken);
        }

        public void SetImagingSettings(string videoSourceToken, ImagingSettings20 settings, bool forcePersistence)
        {
            Channel.SetImagingSettings(videoSourceToken, settings, forcePersistence);
        }

        public MoveOptions20 GetMoveOptions(string videoSourceToken)
        {
            return Channel.GetMoveOptions(videoSourceToken);
        }

        public void Move(string videoSourceToken, FocusMove focus)
        {
            Channel.Move(videoSourceToken, focus);
        }

        public void Stop(string videoSourceToken)
        {
            Channel.Stop(videoSourceToken);
        }
    }

    /// <summary>tt:ImagingSettings20, its focus part only (what OnvifPtzFrameProvider reads and writes back; a
    /// SetImagingSettings without the other parts leaves them as they are).</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ImagingSettings20
    {
        public FocusConfiguration20 Focus { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class FocusConfiguration20
    {
        public AutoFocusMode AutoFocusMode { get; set; }
        public float DefaultSpeed { get; set; }
        [XmlIgnore] public bool DefaultSpeedSpecified { get; set; }
        public float NearLimit { get; set; }
        [XmlIgnore] public bool NearLimitSpecified { get; set; }
        public float FarLimit { get; set; }
        [XmlIgnore] public bool FarLimitSpecified { get; set; }
    }

    /// <summary>tt:MoveOptions20, its continuous focus part (the speed range).</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class MoveOptions20
    {
        public ContinuousFocusOptions Continuous { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ContinuousFocusOptions
    {
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.FloatRange Speed { get; set; }
    }

    /// <summary>tt:FocusMove, its continuous move (a speed).</summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class FocusMove
    {
        public ContinuousFocus Continuous { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ContinuousFocus
    {
        public float Speed { get; set; }
    }
}

namespace MideDor.OnvifRecordingControl
{
    internal class RecordingPortClient : ClientBase<global::IRecordingPort>
    {
        public RecordingPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }
    }
}

namespace MideDor.OnvifRecordingSearch
{
    // The recording and event searches ArchiveWatcher runs: a search started for its token, its results asked page by page.
    internal class SearchPortClient : ClientBase<global::ISearchPortService>
    {
        public SearchPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string FindRecordings(SearchScope scope, int maxMatches, string keepAliveTime)
        {
            return Channel.FindRecordings(new global::FindRecordingsRequest(scope, maxMatches, keepAliveTime)).SearchToken;
        }

        public FindRecordingResultList GetRecordingSearchResults(string searchToken, int minResults, int maxResults, string waitTime)
        {
            return Channel.GetRecordingSearchResults(new global::GetRecordingSearchResultsRequest(searchToken, minResults, maxResults, waitTime)).ResultList;
        }

        public string FindEvents(System.DateTime startPoint, System.DateTime endPoint, SearchScope scope, EventFilter searchFilter, bool includeStartState, int maxMatches, string keepAliveTime)
        {
            return Channel.FindEvents(new global::FindEventsRequest(startPoint, endPoint, scope, searchFilter, includeStartState, maxMatches, keepAliveTime)).SearchToken;
        }

        public FindEventResultList GetEventSearchResults(string searchToken, int minResults, int maxResults, string waitTime)
        {
            return Channel.GetEventSearchResults(new global::GetEventSearchResultsRequest(searchToken, minResults, maxResults, waitTime)).ResultList;
        }
    }
}

namespace MideDor.OnvifReplay
{
    /// <summary>The replay service's capabilities and configuration, the schema types the replay contract
    /// (IReplayPort.cs) names; nothing reads their members.</summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://www.onvif.org/ver10/replay/wsdl")]
    public class Capabilities
    {
    }

    [System.Xml.Serialization.XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ReplayConfiguration
    {
    }

    internal class ReplayPortClient : ClientBase<global::IReplayPort>
    {
        public ReplayPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>The RTSP address the recording of the token plays from.</summary>
        public string GetReplayUri(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.StreamSetup streamSetup, string recordingToken)
        {
            return Channel.GetReplayUri(new global::GetReplayUriRequest(streamSetup, recordingToken)).Uri;
        }
    }
}

namespace MideDor.OnvifMedia2
{
    using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
    using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

    // The Media2 (profile T) calls OnvifProfileConfigurator makes, over 081's Media2 contract.
    internal class Media2Client : ClientBase<IMedia2>
    {
        public Media2Client(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public MediaProfile[] GetProfiles(string token, string[] type)
        {
            return Channel.GetProfiles(new GetProfilesRequest1 { Token = token, Type = type }).Profiles;
        }

        public string CreateProfile(string name, ConfigurationRef[] configuration)
        {
            return Channel.CreateProfile(new CreateProfileRequest { Name = name, Configuration = configuration }).Token;
        }

        public void AddConfiguration(string profileToken, string name, ConfigurationRef[] configuration)
        {
            Channel.AddConfiguration(new AddConfigurationRequest { ProfileToken = profileToken, Name = name, Configuration = configuration });
        }

        public VideoSourceConfiguration[] GetVideoSourceConfigurations(string configurationToken, string profileToken)
        {
            return Channel.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest1 { ConfigurationToken = configurationToken, ProfileToken = profileToken }).Configurations;
        }

        public VideoEncoder2Configuration[] GetVideoEncoderConfigurations(string configurationToken, string profileToken)
        {
            return Channel.GetVideoEncoderConfigurations(new GetVideoEncoderConfigurationsRequest1 { ConfigurationToken = configurationToken, ProfileToken = profileToken }).Configurations;
        }

        public AudioSourceConfiguration[] GetAudioSourceConfigurations(string configurationToken, string profileToken)
        {
            return Channel.GetAudioSourceConfigurations(new GetAudioSourceConfigurationsRequest1 { ConfigurationToken = configurationToken, ProfileToken = profileToken }).Configurations;
        }

        public AudioEncoder2Configuration[] GetAudioEncoderConfigurations(string configurationToken, string profileToken)
        {
            return Channel.GetAudioEncoderConfigurations(new GetAudioEncoderConfigurationsRequest1 { ConfigurationToken = configurationToken, ProfileToken = profileToken }).Configurations;
        }

        public VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(string configurationToken, string profileToken)
        {
            return Channel.GetVideoSourceConfigurationOptions(configurationToken, profileToken);
        }

        public VideoEncoder2ConfigurationOptions[] GetVideoEncoderConfigurationOptions(string configurationToken, string profileToken)
        {
            return Channel.GetVideoEncoderConfigurationOptions(new GetVideoEncoderConfigurationOptionsRequest { ConfigurationToken = configurationToken, ProfileToken = profileToken }).Options;
        }

        public void SetVideoEncoderConfiguration(VideoEncoder2Configuration configuration)
        {
            Channel.SetVideoEncoderConfiguration(configuration);
        }

        public string GetStreamUri(string protocol, string profileToken)
        {
            return Channel.GetStreamUri(new GetStreamUriRequest { Protocol = protocol, ProfileToken = profileToken }).Uri;
        }
    }
}
