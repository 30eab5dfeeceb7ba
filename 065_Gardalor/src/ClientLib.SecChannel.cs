/*
 * Adapts a SecChannel object to the channel and server interfaces, and answers device-type
 * capability questions from a device registry. ChannelSettingsAdapter and ChannelDescriptor hold
 * no channel values of their own: they read and write the wrapped SecChannel, so a change made
 * through one view shows up in the other. DeviceSupportFacade builds one DevTypeLookup over the
 * registry, shares it with the network, stream-catalog, dev-type and device helpers, and passes
 * each query to one of them. Most device queries first resolve the type through the lookup and
 * return false, an empty value or null when it yields nothing, before indexing the registry tables
 * by the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;

/// <summary>
/// Presents a SecChannel as IChannelConfig by forwarding every property and method to it, so the
/// adapter itself keeps no copy of the channel's settings.
/// </summary>
public class ChannelSettingsAdapter : IChannelConfig
{
    /// <summary>
    /// Public and mutable: reassigning it changes where the forwarding members point, but
    /// _networkSettings and _channelInfo keep wrapping the channel passed to the constructor.
    /// </summary>
    public SecChannel SecChannel;

    readonly IServerInfo _channelInfo;
    readonly IChannelRuntimeSettings _networkSettings;

    /// <summary>
    /// Both helpers wrap the same secChannel as the adapter, so settings, descriptor and adapter
    /// all act on one object.
    /// </summary>
    public ChannelSettingsAdapter(SecChannel secChannel)
    {
        SecChannel = secChannel;
        _networkSettings = new SecChannelSettingsAdapter(secChannel);
        _channelInfo = new ChannelDescriptor(secChannel);
    }

    IServerInfo IChannelConfig.ChannelInfo { get { return _channelInfo; } }

    IChannelRuntimeSettings IChannelConfig.NetworkSettings { get { return _networkSettings; } }

    /// <summary>
    /// Write-only through this interface; the value is read back through IServerInfo.DevTypeId on
    /// the ChannelDescriptor, which reads the same SecChannel.
    /// </summary>
    Guid IChannelConfig.DevTypeId
    {
        set { SecChannel.DevTypeId = value; }
    }

    public OnvifSettings OnvifSettings
    {
        get { return SecChannel.OnvifSettings; }
        set { SecChannel.OnvifSettings = value; }
    }

    string IChannelConfig.AddressPoint { get { return SecChannel.AddressPoint; } }

    public void SetAddressPoint(string addressPoint)
    {
        SecChannel.AddressPoint = addressPoint;
    }

    bool IChannelConfig.IsMultiChannelServer
    {
        get { return SecChannel.IsMultiChannelServer; }
        set { SecChannel.IsMultiChannelServer = value; }
    }

    int IChannelConfig.ChannelNum
    {
        get { return SecChannel.ChannelNum; }
        set { SecChannel.ChannelNum = value; }
    }

    string IChannelConfig.Login
    {
        get { return SecChannel.Login; }
        set { SecChannel.Login = value; }
    }

    string IChannelConfig.Ip
    {
        get { return SecChannel.Ip; }
        set { SecChannel.Ip = value; }
    }

    string IChannelConfig.Password
    {
        get { return SecChannel.Password; }
        set { SecChannel.Password = value; }
    }

    bool IChannelConfig.IsIpv6Enabled
    {
        get { return SecChannel.IsIpv6Enabled; }
        set { SecChannel.IsIpv6Enabled = value; }
    }

    /// <summary>
    /// The getter returns the channel's value; the setter turns null into false, so assigning null
    /// stores false rather than clearing the flag.
    /// </summary>
    bool? IChannelConfig.IsProxyActive
    {
        get { return SecChannel.IsProxyEnabled; }
        set { SecChannel.IsProxyEnabled = (value != null) ? value.Value : false; }
    }

    /// <summary>
    /// Same null-to-false rule as IsProxyActive; the four flags below follow it as well.
    /// </summary>
    bool? IChannelConfig.IsNarrow
    {
        get { return SecChannel.IsNarrow; }
        set { SecChannel.IsNarrow = (value != null) ? value.Value : false; }
    }

    bool? IChannelConfig.IsUseAlternativeDecoder
    {
        get { return SecChannel.IsUseAlternativeDecoder; }
        set { SecChannel.IsUseAlternativeDecoder = (value != null) ? value.Value : false; }
    }

    bool? IChannelConfig.IsUseDXVA
    {
        get { return SecChannel.IsUseDXVA; }
        set { SecChannel.IsUseDXVA = (value != null) ? value.Value : false; }
    }

    bool? IChannelConfig.IsSecureConnectionEnabled
    {
        get { return SecChannel.IsSecureConnectionEnabled; }
        set { SecChannel.IsSecureConnectionEnabled = (value != null) ? value.Value : false; }
    }

    /// <summary>
    /// DeviceNetworkInfoProvider.GetExternalNetworkPorts reads this as the channel's per-port
    /// overrides; a null value there means no overrides.
    /// </summary>
    public Dictionary<int, ExternalNetworkPortInfo> ExternalNetworkPorts {
        get { return SecChannel.ExternalNetworkPorts; }
        set { SecChannel.ExternalNetworkPorts = value; }
    }

    /// <summary>
    /// Both extract methods return whatever SecChannel builds, with no work in the adapter.
    /// </summary>
    public ConnectionParameters ExtractConnectionParameters()
    {
        return SecChannel.ExtractConnectionParameters();
    }

    public SubStreamParameters[] ExtractSubStreamParameters()
    {
        return SecChannel.ExtractSubStreamParameters();
    }

}

/// <summary>
/// IServerInfo view of a single SecChannel; apart from SetDevTypeId, its members only read the
/// channel.
/// </summary>
public class ChannelDescriptor : IServerInfo
{
    public SecChannel SecChannel { get; }

    public ChannelDescriptor(SecChannel secChannel)
    {
        SecChannel = secChannel;
    }

    Guid IServerInfo.Id { get { return SecChannel.Id; } }

    bool IServerInfo.IsConfigured { get { return SecChannel.IsConfigured; } }

    Guid IServerInfo.DevTypeId
    {
        get { return SecChannel.DevTypeId; }
    }

    public void SetDevTypeId(Guid devTypeId)
    {
        SecChannel.DevTypeId = devTypeId;
    }

    /// <summary>
    /// The conditional passes the flag through unchanged, so a recorder-only channel reports the
    /// special recorder license as active.
    /// </summary>
    bool IServerInfo.IsSpecialRecorderLicenseActive { get { return SecChannel.IsOnlyRegistratorChannel ? true : false; } }

    /// <summary>
    /// Fixed at 1 because the descriptor stands for one channel; it does not consult
    /// IsMultiChannelServer.
    /// </summary>
    public int GetAllChannelsCount()
    {
        return 1;
    }

}

/// <summary>
/// Група методів для отримання характеристик відеокамери
/// </summary>
class DeviceNetworkInfoProvider
{
	/// <summary>
	/// A null result from _devTypeLookup.GetDevTypeInfo is treated as an unknown type and
	/// short-circuits the queries below; _registry supplies the per-type tables.
	/// </summary>
	readonly IDeviceRegistry _registry;
	readonly DevTypeLookup _devTypeLookup;

	public DeviceNetworkInfoProvider(IDeviceRegistry registry, DevTypeLookup devTypeLookup)
	{
		_registry = registry;
		_devTypeLookup = devTypeLookup;
	}

    /// <summary>
    /// A type the lookup does not resolve gets a new empty list; otherwise the list comes from that
    /// type's registration entry.
    /// </summary>
    public List<ExternalNetworkPortDescriptor> ListExternalNetworkPortDescriptors(Guid devTypeId)
	{
		if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
		{
            return new List<ExternalNetworkPortDescriptor>();
		}

		return _registry.DevTypeRegistrations[devTypeId].ExternalNetworkPortDescriptors;
	}

    /// <summary>
    /// Merges the type's port defaults with the channel's overrides. Example: descriptors 1
    /// (default A) and 2 (default B), overrides {2: X, 5: Y} give {1: A with false, 2: X, 5: Y}.
    /// Types without the capability get an empty dictionary even if the channel has overrides.
    /// </summary>
    public Dictionary<int, ExternalNetworkPortInfo> GetExternalNetworkPorts(Guid devTypeId, IChannelConfig chDef)
    {
        if (SupportsExternalNetworkPorts(devTypeId))
        {
            // ToDictionary throws ArgumentException if two descriptors share a PortKey; each
            // default entry is built from the descriptor's DefaultValue and false.
            var result = ListExternalNetworkPortDescriptors(devTypeId).ToDictionary(
                descriptor => descriptor.PortKey, descriptor => new ExternalNetworkPortInfo(descriptor.DefaultValue, false));

            // chDef is dereferenced only on this branch, so it must be non-null whenever the type
            // supports external ports.
            if (chDef.ExternalNetworkPorts != null)
            {
                foreach (var port in chDef.ExternalNetworkPorts)
                {
                    // A channel entry replaces the default for its key; keys with no descriptor
                    // are kept as extra ports, not dropped.
                    if (result.ContainsKey(port.Key))
                    {
                        result[port.Key] = port.Value;
                    }
                    else
                    {
                        result.Add(port.Key, port.Value);
                    }
                }
            }

            return result;
        }

        return new Dictionary<int, ExternalNetworkPortInfo>();
    }

    /// <summary>
    /// Port support depends solely on the PlaybackRobotics2_0 flag of the resolved type; an
    /// unresolved type gives false.
    /// </summary>
    bool SupportsExternalNetworkPorts(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return reg.Capabilities.HasFlag(DevType_Capabilities.PlaybackRobotics2_0);
    }

    /// <summary>
    /// Checks both the type and the format with ContainsKey before indexing, so a missing level
    /// returns null instead of looking up an absent key.
    /// </summary>
    public NetworkConnectionTypes? TryFindNetworkConnectionType(Guid devTypeId, VideoStreamFormats streamFormat)
    {
        if (_registry.RtfrReferences.ContainsKey(devTypeId) && _registry.RtfrReferences[devTypeId].ContainsKey(streamFormat))
        {
            return _registry.RtfrReferences[devTypeId][streamFormat].ConnectionType;
        }

        return null;
    }

    /// <summary>
    /// Only the type is checked through the lookup; unlike TryFindNetworkConnectionType, the
    /// format's RtfrReferences entry is indexed without a ContainsKey test. An unresolved type
    /// returns an empty string.
    /// </summary>
    public string GetMainConnectionTypeDescription(Guid devTypeId, VideoStreamFormats streamFormat)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return string.Empty;
        }

        return ConnectionTypeFormatter.GetDescription(_registry.RtfrReferences[devTypeId][streamFormat].ConnectionType);
    }

}

/// <summary>
/// Група методів для отримання характеристик відеокамери
/// </summary>
class DeviceCapabilityChecker
{
    readonly IDeviceRegistry _registry;
    readonly DevTypeLookup _devTypeLookup;

    public DeviceCapabilityChecker(IDeviceRegistry registry, DevTypeLookup devTypeLookup)
    {
        _registry = registry;
        _devTypeLookup = devTypeLookup;
    }

    /// <summary>
    /// Returns true at the first registered format whose supported stream types include
    /// SMSStreamVideo; a type with no formats gives false.
    /// </summary>
    public bool HasMotionStream(Guid devTypeId)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return false;
        }

        foreach (MediaStream_RegInfo i in _registry.RtfrReferences[devTypeId].Values)
        {
            if ((i.Capabilities.SupportedStreamTypes & ChannelStreamTypes.SMSStreamVideo) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Converts the stream type to its sound stream flag and tests it against one format's
    /// supported types; the type is validated, the format is indexed directly.
    /// </summary>
    public bool IsSoundSupported(Guid devTypeId, StreamTypes streamType, VideoStreamFormats videoStreamFormats)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return false;
        }

        var ct = streamType.ToSoundChannelStreamType();

        return ((_registry.RtfrReferences[devTypeId][videoStreamFormats].Capabilities.SupportedStreamTypes & ct) != 0);
    }

    /// <summary>
    /// Same scan as HasMotionStream, looking for SMSStreamAlarm instead.
    /// </summary>
    public bool HasIoStream(Guid devTypeId)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return false;
        }

        foreach (MediaStream_RegInfo i in _registry.RtfrReferences[devTypeId].Values)
        {
            if ((i.Capabilities.SupportedStreamTypes & ChannelStreamTypes.SMSStreamAlarm) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The FishEyeCamera flag alone decides panoramic support.
    /// </summary>
    public bool HasPanoramicCapability(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return (reg.Capabilities & DevType_Capabilities.FishEyeCamera) != 0;
    }

    /// <summary>
    /// An unresolved type gives an empty array, but a resolved type with no PanoramicModes entry
    /// gives null because TryGetValue leaves modes unset; the table is keyed by reg.DeviceTypeGuid,
    /// not the passed id.
    /// </summary>
    public PanoramicMode[] GetPanoramicModes(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return new PanoramicMode[0];
        }

        PanoramicMode[] modes;
        _registry.PanoramicModes.TryGetValue(reg.DeviceTypeGuid, out modes);

        return modes;
    }

    /// <summary>
    /// Any format whose supported stream types pass IsSound makes this true.
    /// </summary>
    public bool HasSoundStream(Guid devTypeId)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return false;
        }

        foreach (MediaStream_RegInfo i in _registry.RtfrReferences[devTypeId].Values)
        {
            if (i.Capabilities.SupportedStreamTypes.IsSound())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans every format without stopping early; true only if some format has SMSStreamAudioOut
    /// and the type also has a non-null SupportedOutputSoundCodec.
    /// </summary>
    public bool HasOutputSound(Guid devTypeId)
    {
        var hasAudioOut = false;
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        foreach (MediaStream_RegInfo i in _registry.RtfrReferences[devTypeId].Values)
        {
            if ((i.Capabilities.SupportedStreamTypes & ChannelStreamTypes.SMSStreamAudioOut) != 0)
            {
                hasAudioOut = true;
            }
        }

        return (hasAudioOut && (reg.SupportedOutputSoundCodec != null));
    }

    public bool HasWasherCapability(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return reg.Capabilities.HasFlag(DevType_Capabilities.WasherControl);
    }

    public bool HasPtzCapability(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return (reg.Capabilities & DevType_Capabilities.PanTiltZoom) != 0;
    }

    /// <summary>
    /// Same unresolved-type rule as its neighbours, written as one expression.
    /// </summary>
    public bool HasArchiveCapability(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        return reg != null && reg.Capabilities.HasFlag(DevType_Capabilities.PlaybackMode);
    }

    /// <summary>
    /// An unresolved type gives an empty array; otherwise the registration's ArchivePlaybackSpeeds
    /// is returned as it is.
    /// </summary>
    public double[] GetArchiveSpeeds(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return new double[0];
        }

        return reg.ArchivePlaybackSpeeds;
    }

    /// <summary>
    /// True when the DoNotUseStorageAtStatupOfRealTimePlayingMode flag is absent; the facade
    /// exposes this as StorageConcurrentAccessIsSupported.
    /// </summary>
    public bool HasExclusiveStorage(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return (!reg.Capabilities.HasFlag(DevType_Capabilities.DoNotUseStorageAtStatupOfRealTimePlayingMode));
    }

    /// <summary>
    /// Has no null guard: the id must resolve, since a null type info throws NullReferenceException
    /// on the StorageType access.
    /// </summary>
    public DeviceStorageType GetStorageType(Guid devTypeId)
    {
        return _devTypeLookup.GetDevTypeInfo(devTypeId).StorageType;
    }

    public bool HasSdVideoCorrection(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return reg.Capabilities.HasFlag(DevType_Capabilities.InternalSecondaryCorrectionIsAvailable);
    }

    public bool HasSdVideoStabilization(Guid devTypeId)
    {
        var reg = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (reg == null)
        {
            return false;
        }

        return reg.Capabilities.HasFlag(DevType_Capabilities.InternalStabilisationIsAvailable);
    }
}

/// <summary>
/// Група методів для отримання характеристик відеокамери
/// </summary>
public class DeviceSupportFacade : IDeviceCapabilities
{
    readonly DeviceNetworkInfoProvider _networkInfo;
    readonly VideoStreamCatalog _videoStreamCatalog;
    readonly DevTypeCapabilityChecker _devTypeChecker;
    readonly DeviceCapabilityChecker _deviceChecker;

    /// <summary>
    /// A single DevTypeLookup is shared by all four helpers; DevTypeCapabilityChecker receives only
    /// the lookup, the others also get the registry.
    /// </summary>
    public DeviceSupportFacade(IDeviceRegistry registry)
    {
        var devTypeLookup = new DevTypeLookup(registry);
        _networkInfo = new DeviceNetworkInfoProvider(registry, devTypeLookup);
        _videoStreamCatalog = new VideoStreamCatalog(registry, devTypeLookup);
        _devTypeChecker = new DevTypeCapabilityChecker(devTypeLookup);
        _deviceChecker = new DeviceCapabilityChecker(registry, devTypeLookup);
    }

    /// <summary>
    /// Facade names differ from the helper calls behind them, so check the helper for the actual
    /// rule, e.g. DeviceIsDvr returns HasRequiredCapabilities.
    /// </summary>
    public bool DeviceIsDvr(Guid devTypeId)
    {
        return _devTypeChecker.HasRequiredCapabilities(devTypeId);
    }

    public bool DeviceIsVideoServer(Guid devTypeId)
    {
        return _devTypeChecker.HasCapability2(devTypeId);
    }

    public bool DeviceIsDoorphone(Guid devTypeId)
	{
		return _devTypeChecker.IsDoorphone(devTypeId);
	}

    public bool IsServerStartChannelFromOne(Guid devTypeId)
	{
		return _devTypeChecker.HasCapability128(devTypeId);
	}

    public bool OnlyCamerasAreSupported(Guid devTypeId)
    {
		return _devTypeChecker.SupportsOnlyCameras(devTypeId);
    }


	public bool MotionDetectionIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasMotionStream(devTypeId);
	}

    public List<VideoStreamFormats> GetVideoStreamFormats(Guid devTypeId, StreamTypes streamType)
    {
        return _videoStreamCatalog.GetVideoStreamFormats(devTypeId, streamType);
    }

    public List<ExternalNetworkPortDescriptor> GetExternalNetworkPortDescriptors(Guid devTypeId)
    {
        return _networkInfo.ListExternalNetworkPortDescriptors(devTypeId);
    }

    public Dictionary<StreamTypes, Dictionary<VideoStreamFormats, DeviceParameters>> GetDeviceParametersMap(Guid devTypeId)
    {
        return _videoStreamCatalog.GetDeviceParametersMap(devTypeId);
    }

    public string GetDeviceModelName(Guid devTypeId)
    {
        return _devTypeChecker.GetDevTypeModelName(devTypeId);
    }

    public string GetDeviceBrandName(Guid devTypeId)
    {
        return _devTypeChecker.GetDevTypeBrandName(devTypeId);
    }

    public bool IsStreamSupported(Guid devTypeId, StreamTypes streamType)
    {
        return _videoStreamCatalog.SupportsStreamType(devTypeId, streamType);
    }

    public bool IsSoundSupported(Guid devTypeId, StreamTypes streamType, VideoStreamFormats streamFormat)
    {
        return _deviceChecker.IsSoundSupported(devTypeId, streamType, streamFormat);
    }

    public NetworkConnectionTypes? TryFindNetworkConnectionType(Guid devTypeId, VideoStreamFormats streamFormat)
    {
        return _networkInfo.TryFindNetworkConnectionType(devTypeId, streamFormat);
    }

    public string GetMainConnectionTypeDescription(Guid devTypeId, VideoStreamFormats streamFormat)
    {
        return _networkInfo.GetMainConnectionTypeDescription(devTypeId, streamFormat);
    }

	public bool IoIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasIoStream(devTypeId);
	}

	public bool PanoramicModesAreSupported(Guid devTypeId)
	{
		return _deviceChecker.HasPanoramicCapability(devTypeId);
	}

    /// <summary>
    /// Can return null for a known type that has no panoramic-mode entry, and an empty array for an
    /// unresolved one.
    /// </summary>
    public PanoramicMode[] GetPanoramicModes(Guid devTypeId)
    {
        return _deviceChecker.GetPanoramicModes(devTypeId);
    }

	public bool SoundIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasSoundStream(devTypeId);
	}

	public bool OutputSoundIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasOutputSound(devTypeId);
	}

	public bool WasherIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasWasherCapability(devTypeId);
	}

	public bool PtzIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasPtzCapability(devTypeId);
	}

    /// <summary>
    /// chDef must be non-null when the type supports external ports; see the merge rule in
    /// DeviceNetworkInfoProvider.
    /// </summary>
    public Dictionary<int, ExternalNetworkPortInfo> GetExternalNetworkPorts(Guid devTypeId, IChannelConfig chDef)
    {
        return _networkInfo.GetExternalNetworkPorts(devTypeId, chDef);
    }

	public bool ArchiveIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasArchiveCapability(devTypeId);
	}

	public double[] GetArchivePlaybackSpeeds(Guid devTypeId)
	{
		return _deviceChecker.GetArchiveSpeeds(devTypeId);
	}

	/// <summary>
	/// Returns HasExclusiveStorage unchanged, i.e. true when the type lacks the storage-at-startup
	/// flag.
	/// </summary>
	public bool StorageConcurrentAccessIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasExclusiveStorage(devTypeId);
	}

	/// <summary>
	/// Throws for an unresolved type, because GetStorageType does not check the lookup result.
	/// </summary>
	public DeviceStorageType GetDeviceStorageType(Guid devTypeId)
	{
		return _deviceChecker.GetStorageType(devTypeId);
	}

	public bool SdVideoCorrectionIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasSdVideoCorrection(devTypeId);
	}

	public bool SdVideoStabilizationIsSupported(Guid devTypeId)
	{
		return _deviceChecker.HasSdVideoStabilization(devTypeId);
	}

	public bool IsSecureConnectionSupported(Guid devTypeId)
	{
		return _devTypeChecker.HasCapability2097152(devTypeId);
	}

    public CameraBuiltInAnalystDescription[] GetCameraBuiltInAnalystDescriptions(Guid devTypeId)
    {
        return _devTypeChecker.GetCameraBuiltInAnalystDescriptions(devTypeId);
    }
}
