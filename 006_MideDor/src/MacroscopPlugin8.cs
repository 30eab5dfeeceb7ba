/*
 * Registers one device type with the host and tells it which frame source class to build for each
 * stream format. The static constructor records the device type GUID and model name in the model
 * registry before any instance is used. Initialize then routes logging to the host's log manager
 * and registers the device type with its camera service factory. It also registers two media
 * stream descriptions, one for VPU and one for H.265.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Плагин 
/// </summary>
public class MacroscopPlugin8 : IPlugin
{
    public const string DeviceTypeGuidText = "DFDD0946-FDDE-43D0-BE8C-9E5AA490BA28";
    public const string DevBrandName = "Sample Reader";
    public static Dictionary<Guid, string> DeviceTypeNames;

    static MacroscopPlugin8()
    {
        DeviceTypeNames = new Dictionary<Guid, string>();
        DeviceTypeNames.Add(new Guid(DeviceTypeGuidText), DevBrandName);
        // The dictionary holds one entry, so the loop registers exactly one model.
        foreach (var guid in DeviceTypeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, DeviceTypeNames[guid]);
        }
    }

    /// <summary>
    /// Plugin id
    /// </summary>
    public Guid Id => new Guid("D0BBD6BF-354F-43F7-A3B1-1C195E5B84D3");

    /// <summary>
    /// Plugin name  
    /// </summary>
    public string Name => DevBrandName;

    /// <summary>
    /// Plugin author name
    /// </summary>
    public string Vendor => "Macroscop";

    /// <summary>
    /// Called by the host to initialize the plugin.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // Logging is connected first so messages written through LogFacade during registration and
        // by the stream sources reach the host.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterIpSource(host);
    }

    private void RegisterIpSource(IPluginHost host)
    {
        var devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        devType.DevTypeModelName = DeviceTypeNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = DevBrandName;
        devType.Capabilities = DevType_Capabilities.IPVideoOnly;
        // The factory runs per camera and looks only at the first sub-stream: VPU selects
        // FileWatchFrameSource, which paces timestamped files, and H.265 selects
        // SequentialFileFrameSource, which plays numbered files. Any other format leaves the
        // primary stream class as CameraService set it.
        devType.GetCameraService = (conParam, subParams) =>
        {
            var svc = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.VPU) // VPU
            {
                svc.StreamClasses[ChannelStreamTypes.Primary] = typeof(FileWatchFrameSource);
            }
            if (subParams[0].StreamFormat == VideoStreamFormats.H265) // H.265
            {
                svc.StreamClasses[ChannelStreamTypes.Primary] = typeof(SequentialFileFrameSource);
            }
            return svc;
        };
        host.RegisterDevType(devType);

        MediaStream_RegInfo mediaStream = new MediaStream_RegInfo();
        mediaStream.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mediaStream.StreamFormat = VideoStreamFormats.VPU;
        mediaStream.ConnectionType = NetworkConnectionTypes.TCP_IP;
        mediaStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        // Both parameter arrays have two elements left at their default values.
        mediaStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream);

        // This description matches the one above except for the format, so a camera of this type
        // can be set to either VPU or H.265.
        MediaStream_RegInfo mediaStreamh265 = new MediaStream_RegInfo();
        mediaStreamh265.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mediaStreamh265.StreamFormat = VideoStreamFormats.H265;
        mediaStreamh265.ConnectionType = NetworkConnectionTypes.TCP_IP;
        mediaStreamh265.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mediaStreamh265.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamh265.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamh265);
    }
}
