using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// What the device types the plug-ins registered (the server's plug-in host) can do, as the configuration's REST
/// resources check a channel's settings against its model: an unregistered type can do nothing.
/// </summary>
internal class ArchiveSupportChecker
{
    readonly ServerPluginHost _registry;
    readonly DevTypeLookup _devTypeLookup;
    readonly DevTypeCapabilityChecker _devTypeChecker;

    public ArchiveSupportChecker(ServerPluginHost registry)
    {
        _registry = registry;
        _devTypeLookup = new DevTypeLookup(registry);
        _devTypeChecker = new DevTypeCapabilityChecker(_devTypeLookup);
    }

    bool Has(Guid devTypeId, DevType_Capabilities capability)
    {
        var devType = _devTypeLookup.GetDevTypeInfo(devTypeId);
        return devType != null && devType.Capabilities.HasFlag(capability);
    }

    public string GetDeviceBrandName(Guid devTypeId)
    {
        return _devTypeChecker.GetDevTypeBrandName(devTypeId);
    }

    public bool DeviceIsVideoServer(Guid devTypeId)
    {
        return _devTypeChecker.HasCapability2(devTypeId);
    }

    public bool IsServerStartChannelFromOne(Guid devTypeId)
    {
        return _devTypeChecker.HasCapability128(devTypeId);
    }

    public bool IsSecureConnectionSupported(Guid devTypeId)
    {
        return _devTypeChecker.HasCapability2097152(devTypeId);
    }

    public bool SoundIsSupported(Guid devTypeId)
    {
        return Has(devTypeId, DevType_Capabilities.Audio);
    }

    public bool OutputSoundIsSupported(Guid devTypeId)
    {
        return Has(devTypeId, DevType_Capabilities.OutputSound);
    }

    public bool IoIsSupported(Guid devTypeId)
    {
        return Has(devTypeId, DevType_Capabilities.IODevice);
    }

    public bool PtzIsSupported(Guid devTypeId)
    {
        return Has(devTypeId, DevType_Capabilities.Ptz);
    }

    public bool ArchiveIsSupported(Guid devTypeId)
    {
        return Has(devTypeId, DevType_Capabilities.Archive);
    }

    /// <summary>The video formats a stream of the type comes in: those of its registered media streams that carry it.</summary>
    public List<VideoStreamFormats> GetVideoStreamFormats(Guid devTypeId, StreamTypes streamType)
    {
        Dictionary<VideoStreamFormats, MediaStream_RegInfo> streams;
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null || !_registry.RtfrReferences.TryGetValue(devTypeId, out streams))
            return new List<VideoStreamFormats>();
        var channelStream = streamType.ToVideoChannelStreamType();
        return streams.Where(s => (s.Value.Capabilities.SupportedStreamTypes & channelStream) != 0).Select(s => s.Key).ToList();
    }

    /// <summary>The main stream of every registered type; another stream where a media stream of the type carries it.</summary>
    public bool IsStreamSupported(Guid devTypeId, StreamTypes streamType)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
            return false;
        return streamType == StreamTypes.Main || GetVideoStreamFormats(devTypeId, streamType).Count > 0;
    }

    public List<ExternalNetworkPortDescriptor> GetExternalNetworkPortDescriptors(Guid devTypeId)
    {
        var devType = _devTypeLookup.GetDevTypeInfo(devTypeId);
        return devType?.ExternalNetworkPortDescriptors ?? new List<ExternalNetworkPortDescriptor>();
    }

    /// <summary>The type's ports, each under its key: the one the channel sets, else the descriptor's default.</summary>
    public Dictionary<int, ExternalNetworkPortInfo> GetExternalNetworkPorts(Guid devTypeId, SecChannelPortSource portSource)
    {
        var result = new Dictionary<int, ExternalNetworkPortInfo>();
        foreach (var descriptor in GetExternalNetworkPortDescriptors(devTypeId))
        {
            ExternalNetworkPortInfo port;
            result[descriptor.PortKey] = portSource.TryGetPort(descriptor.PortKey, out port)
                ? port
                : new ExternalNetworkPortInfo(descriptor.DefaultPortValue, false);
        }
        return result;
    }
}

/// <summary>The network ports a channel's settings set, by port key.</summary>
internal class SecChannelPortSource
{
    readonly SecChannel _channel;

    public SecChannelPortSource(SecChannel channel)
    {
        _channel = channel;
    }

    public bool TryGetPort(int portKey, out ExternalNetworkPortInfo port)
    {
        port = null;
        return _channel.ExternalNetworkPorts != null && _channel.ExternalNetworkPorts.TryGetValue(portKey, out port);
    }
}

/// <summary>The checker over the plug-ins' registrations, as the REST configure request makes it.</summary>
internal class AnalystArchiveSupportChecker : ArchiveSupportChecker
{
    public AnalystArchiveSupportChecker(ServerPluginHost registry) : base(registry)
    {
    }
}
