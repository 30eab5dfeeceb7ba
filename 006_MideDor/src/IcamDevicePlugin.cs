/*
 * Registers the iCAM camera type with the plugin host. The static constructor records the one
 * model name in DeviceModels and registers it with DeviceTypeRegistry. Initialize then builds a
 * DevType_RegInfo holding a discovery kit factory, capability flags, one external data port, an
 * output sound codec, and a camera service factory that maps stream types to provider classes.
 * After the device type is registered, media stream info is registered for the same type GUID.
 */
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor;
using System.Net;
using MideDor.DevCon.iCAM;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.PanoramicCamera.Registration;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using iCam_S2_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
// The stream is the DVRIP reader on the 34567 data port (the out MideDor_Source.cs's StreamFrameProvider, a repeat of the
// built FrameStreamProvider; the other version registers FrameStreamProvider itself).
using StreamFrameProvider = FrameStreamProvider;

public class IcamDevicePlugin : IPlugin
{
    /// <summary>
    /// A new Guid is parsed from the same constant string on each get, so every call returns an
    /// equal value.
    /// </summary>
    public Guid Id { get { return new Guid("9D0E5A97-DF8B-4180-9DD3-C1F1240C3C82"); } }
    public string Name { get { return BrandName; } }

    public string VendorName { get { return "LtvGorizont"; } }

    public const string DeviceTypeId = "98C84BE7-8D2C-4111-B6CB-7012355529D7";
    public const string BrandName = "iCAM";

    public static Dictionary<Guid, String> DeviceModels = new Dictionary<Guid, String>();

    /// <summary>
    /// This runs before the type is first used, so DeviceModels already holds its entry when
    /// RegisterDeviceType reads it by GUID.
    /// </summary>
    static IcamDevicePlugin()
    {
        DeviceModels.Add(new Guid(DeviceTypeId), "camera");

        foreach (Guid key in DeviceModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, DeviceModels[key]);
        }

    }

    public void Initialize(IPluginHost host)
    {
       RegisterDeviceType(host);
    }

    private static void RegisterDeviceType(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeId),
            GetDiscoveryKit = () =>
            {
                DiscoveryKit kit = new DiscoveryKit();
                // The kit is rebuilt on each call. Found devices are checked by a verificator
                // given ModelRegex, which matches icam in any case, and the FindFirst flag.
                kit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(ModelRegex, null, RegexVerificationFlags.FindFirst));
                kit.AuthInformation = new NetworkCredential("admin", "");
                return kit;
            }
        };

        // This throws KeyNotFoundException if DeviceModels lacks the type GUID; the static
        // constructor adds it.
        regInfo.DevTypeModelName = DeviceModels[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = (DevType_Capabilities)(DevType_Capabilities.Ptz
            | DevType_Capabilities.None
            | DevType_Capabilities.OutputSound
            | DevType_Capabilities.DigitalInputs
            | DevType_Capabilities.DigitalOutputs);
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { DataPortDescriptor };
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);

        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);

            // Motion detection, event and MD streams share one detection class, while primary and
            // extra streams use the frame stream reader.
            service.StreamClasses[ChannelStreamTypes.MotionDetection] = typeof(iCam_S2_DetectionSubStream);
            service.StreamClasses[ChannelStreamTypes.Event] = typeof(iCam_S2_DetectionSubStream);
            service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iCam_S2_DetectionSubStream);
            service.StreamClasses[ChannelStreamTypes.Primary] = typeof(StreamFrameProvider);
            service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StreamFrameProvider);

            // Extra2Stream and Extra3Stream get a provider only when exactly two sub-parameters
            // are passed. A null subParams throws NullReferenceException here.
            if (subParams.Length == 2)
            {
                service.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(StreamFrameProvider);
                service.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(StreamFrameProvider);
            }

            return service;
        };

        host.RegisterDevType(regInfo);


        // The stream info reuses regInfo.DeviceTypeGuid so it attaches to the type registered just
        // above, and it is sent as MJPEG over HTTP.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo { DeviceTypeGuid = regInfo.DeviceTypeGuid, StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.HTTP };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream
                                | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
        
        host.RegisterMediaStreamInfo(streamInfo);

    }

    private const int DataReceivePort = 555;

    /// <summary>
    /// The descriptor is built from port 34567 and DataReceivePort. Static field initializers run
    /// before the static constructor, so it is set before any registration reads it.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor DataPortDescriptor = new ExternalNetworkPortDescriptor(34567, DataReceivePort, "WapaDataPortName", "WapaDataPortComment", NetworkPortType.ListenTcp, System.Net.Sockets.ProtocolType.Tcp);


    private static readonly Regex ModelRegex = new Regex("icam", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
}
