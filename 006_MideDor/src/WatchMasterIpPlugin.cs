/*
 * Registers the WatchMaster IP model as the DRS device type, with ONVIF discovery, PTZ, main and
 * sub streams, and audio. It also registers two HTTP stream descriptions, one JPEG and one H264.
 * The static constructor fills ModelNames and the model catalog, and Initialize builds the
 * registration records, reading the model name back by GUID. The camera-service factory maps every
 * stream slot to DrsStreamProvider, which sets its RTSP path by format and asks RtspPortResolver3
 * for the port. Both formats registered here therefore share one provider class.
 */
using System;
using System.Collections.Generic;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.CctvProviderFramework.DeviceFactories;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.NetworkPorts;
using System.Net;
using Gardalor.Common.Logging;
using Gardalor.CctvProviderFramework;
using Gardalor.IpDevices;
using Gardalor.Common;
using Gardalor.IpDevices.Registration;
using System.Text.RegularExpressions;
using Gardalor;

public class WatchMasterIpPlugin : IPlugin
{
    public const string WatchMasterDeviceGuid = "2B57F9CB-DCC1-4268-A91D-04A445497104";
    public const string DevTypeName = "DRS";
    public static Dictionary<Guid, string> ModelNames;

    #region static constructor
    static WatchMasterIpPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        // Only one model is added, so the loop below registers exactly this pair with
        // DeviceTypeRegistry.
        ModelNames.Add(new Guid(WatchMasterDeviceGuid), "WatchMaster IP");

        {
            foreach (var guid in ModelNames.Keys)
                DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    #endregion
    public Guid Id
    {
        get { return new Guid("115B8C34-5CD1-4367-A728-59B7E6B875A4"); }
    }
    public string Name
    {
        get { return DevTypeName; }
    }
    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterMyDevTypes(host);
    }


    void RegisterMyDevTypes(IPluginHost host)
    {
        {
            var info = new DevType_RegInfo();
            info.DeviceTypeGuid = new Guid(WatchMasterIpPlugin.WatchMasterDeviceGuid);
            // Discovery uses the regex "WatchMaster" for both pattern arguments, supplies the
            // fixed credential given here, and sets no extra verification flags.
            info.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("WatchMaster"), new Regex("WatchMaster"), new NetworkCredential("admin", "1234"), RegexVerificationFlags.None);
            info.DevTypeModelName = WatchMasterIpPlugin.ModelNames[info.DeviceTypeGuid];
            info.DevTypeBrandName = WatchMasterIpPlugin.DevTypeName;
            info.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz |
                        Gardalor.IpDevices.Registration.DevType_Capabilities.SupportsMainStream |
                        Gardalor.IpDevices.Registration.DevType_Capabilities.SupportsSubStream |
                        Gardalor.IpDevices.Registration.DevType_Capabilities.SupportsAudio;
            // Exposes a single port descriptor, the default one from NetworkPortCatalog.
            info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{
                NetworkPortCatalog.DefaultPortDescriptor
            };
            info.GetCameraService = (cParams, subParams) =>
            {
                // The ONVIF controller supplies the PTZ support behind Ptz.
                var service = new CameraService(cParams, subParams) { ArchiveSourceProvider = new OnvifPtzController(cParams, false) };
                #region serviceChooser
                // No format check is made here. DrsStreamProvider serves every substream and
                // handles the format itself through GetMediaPath and the port lookup.
                Type t = typeof(DrsStreamProvider);

                service.StreamClasses[ChannelStreamTypes.Primary] = t;
                service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = t;

                // The extra slots are filled only for exactly two substreams. One substream, or
                // more than two, leaves them as CameraService set them.
                if (subParams.Length == 2)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = t;
                    service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = t;
                }
                #endregion
                return service;
            };

            host.RegisterDevType(info);

        }
        {
            // The JPEG description, which DrsStreamProvider maps to its MJPEG path and
            // RtspPortResolver3 maps to the rtspPort2 value.
            var info = new MediaStream_RegInfo();
            info.DeviceTypeGuid = new Guid(WatchMasterIpPlugin.WatchMasterDeviceGuid);
            info.StreamFormat = VideoStreamFormats.JPEG;
            info.ConnectionType = NetworkConnectionTypes.Http;
            info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
            info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(info);
        }
        {
            // The H264 description, which uses the H.264 path and the rtspPort value. It has the
            // same stream types and two-slot parameter arrays as the JPEG one.
            var info = new MediaStream_RegInfo();
            info.DeviceTypeGuid = new Guid(WatchMasterIpPlugin.WatchMasterDeviceGuid);
            info.StreamFormat = VideoStreamFormats.H264;
            info.ConnectionType = NetworkConnectionTypes.Http;
            info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
            info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(info);

        }
    }
}
