/*
 * Registers two device types with the plugin host under one brand name; they differ in how frames
 * are fetched. The first uses FrameStreamProvider over HTTP and offers a fixed detection port; the
 * second uses the RTSP provider with the catalog's default port. The static constructor fills
 * ModelNames and registers every model with DeviceTypeRegistry before any instance member runs, so
 * the GUID lookups into ModelNames made during Initialize find their entries. Each registration
 * method registers a DevType_RegInfo and then a MediaStream_RegInfo keyed by the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using LG_RtspProcessingHandler = VH_RealTimeFrameProviding_dH265;



public class CaldabexDevicePlugin : IPlugin
{
    /// <summary>
    /// Created once in the static constructor as a TCP descriptor with 34567 as both of its port
    /// numbers; only the HTTP device type lists it.
    /// </summary>
    public static ExternalNetworkPortDescriptor DetectionPort;

    /// <summary>
    /// These GUID strings are parsed again at every use, and they are the keys of ModelNames, so a
    /// changed string needs a matching dictionary entry.
    /// </summary>
    public const string CaldabexDeviceTypeGuid = "F38D2F89-C805-485C-AF24-445992EB3BDE";
    public const string strDevTypeGuid_Nav5118110ESlimRTSP = "2171D7A3-0885-4771-8E40-D9D6E731BED6";
    public const string strDevTypeBrandName_Navigard = "NAVIGARD";

    /// <summary>
    /// Maps each device-type GUID to its model name; filled only in the static constructor.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    public Guid Id
    {
        get { return new Guid("42841314-E758-44E1-A6C8-32608F3F5278"); }
    }

    public string Name
    {
        get { return strDevTypeBrandName_Navigard; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDevType_Nav5118110ESlim(host);
        RegisterDevType_Nav5118110ESlimRTSP(host);
    }

    /// <summary>
    /// Runs once before the first use of the type; a duplicate key passed to Dictionary.Add would
    /// throw here and fail type initialization.
    /// </summary>
    static CaldabexDevicePlugin()
    {
        DetectionPort = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(CaldabexDeviceTypeGuid), "30А0801");
        ModelNames.Add(new Guid(strDevTypeGuid_Nav5118110ESlimRTSP), "30А0801- RTSP");


        // Each entry is registered with its GUID and model name, so the two models are registered
        // in the order they were added.
        foreach (var _FirmwareTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(_FirmwareTypeGuid, ModelNames[_FirmwareTypeGuid]);
        }
    }

    /// <summary>
    /// Registers the HTTP variant: device info with the detection port and a camera-service
    /// factory, then media info declaring Mjpeg over HTTP.
    /// </summary>
    private void RegisterDevType_Nav5118110ESlim(IPluginHost host)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(CaldabexDeviceTypeGuid),
            DevTypeModelName = ModelNames[new Guid(CaldabexDeviceTypeGuid)],
            DevTypeBrandName = strDevTypeBrandName_Navigard,
            Capabilities =
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.Audio |
                DevType_Capabilities.Video,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                DetectionPort,
            },
            GetCameraService = (conParam, subParams) =>
                {
                    // The host calls this factory with the connection and sub-stream parameters;
                    // the result maps each channel stream type to the class that provides frames
                    // for it.
                    CameraService realTimeFrameProvider = new CameraService(conParam, subParams);
   
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Primary] = typeof(FrameStreamProvider);
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(FrameStreamProvider);

                    // Only a sub-stream array of exactly two entries adds ExtraStream and
                    // PrimarySecondary: with length 1 two stream types are mapped, with length 2
                    // four.
                    if (subParams.Length == 2)
                    {
                        realTimeFrameProvider.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(FrameStreamProvider);
                        realTimeFrameProvider.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(FrameStreamProvider);
                    }

                    return realTimeFrameProvider;
                },
        };
        host.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CaldabexDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.HTTP,
        };
        // ExtraStream is declared supported here, but the factory maps it only when two sub-stream
        // parameters are given.
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream;

        host.RegisterMediaStreamInfo(mediaStream_RegInfo);
    }

    /// <summary>
    /// Same structure as the HTTP variant, but it maps streams to the RTSP handler, lists the
    /// catalog default port and declares RTSP as the connection type; the format stays Mjpeg.
    /// </summary>
    private void RegisterDevType_Nav5118110ESlimRTSP(IPluginHost host)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(strDevTypeGuid_Nav5118110ESlimRTSP),
            DevTypeModelName = ModelNames[new Guid(strDevTypeGuid_Nav5118110ESlimRTSP)],
            DevTypeBrandName = strDevTypeBrandName_Navigard,
            Capabilities =
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.Audio |
                DevType_Capabilities.Video,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            },
            GetCameraService = (conParam, subParams) =>
            {
                CameraService realTimeFrameProvider = new CameraService(conParam, subParams);

                realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Primary] = typeof(LG_RtspProcessingHandler);
                realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(LG_RtspProcessingHandler);

                // Same rule as the HTTP variant: a second sub-stream parameter adds ExtraStream
                // and PrimarySecondary.
                if (subParams.Length == 2)
                {
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(LG_RtspProcessingHandler);
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(LG_RtspProcessingHandler);
                }

                return realTimeFrameProvider;
            },
        };
        host.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(strDevTypeGuid_Nav5118110ESlimRTSP),
            StreamFormat = VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.RTSP,
        };
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream;

        host.RegisterMediaStreamInfo(mediaStream_RegInfo);
    }
}
