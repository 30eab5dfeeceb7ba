/*
 * Registers two camera models with the plugin host. A static constructor fills the
 * GUID-to-model-name table and registers each model. Initialize then sets the host log manager and
 * registers each device type with its discovery kit, its capabilities, a factory that picks stream
 * provider types by sub-stream format, and the formats and connection type each model offers.
 * Formats that a factory does not handle leave that stream slot as CameraService set it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.IO;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Models;

public class SurveonDevicePlugin : IPlugin
{ 
    /// <summary>
    /// The two GUID strings key ModelNamesByGuid and are reused for every DeviceTypeGuid, so a
    /// device type and its media stream entries share one id.
    /// </summary>
    public const string Cam1320TypeId = "0CEB58CB-93CE-4946-8364-28753C23ED9E"; 
    public const string Cam1301TypeId = "0AB2B291-9068-429C-BB7A-AE0CCE4FB446"; 
    public const string BrandName = "Surveon"; 
    
    /// <summary>
    /// Filled once in the static constructor; the register methods index it by GUID, so a type GUID
    /// missing from it would throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;
   
    
    /// <summary>
    /// Registers the device type first, then one media stream entry each for MJPEG and H264, both
    /// over HTTP and both offering all four stream types.
    /// </summary>
    private void RegisterCam1301(IPluginHost b) 
    { 
        DevType_RegInfo c = new DevType_RegInfo(); 
        c.DeviceTypeGuid = new Guid(Cam1301TypeId); 
        c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid]; 
        c.DevTypeBrandName = BrandName; 
        // Discovery runs over ONVIF, with a regular expression built from the brand name and a
        // fixed default credential.
        c.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(BrandName), null, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); 
        // Unlike the other model, this one also claims event stream support.
        c.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions; 
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor }; 
        // Reads subParams[0] directly, so at least one sub-stream entry is required.
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) 
        { 
            CameraService obj = new CameraService(conParam, subParams); 
            // H264 and MJPEG map to the same provider type, so the format check only decides
            // whether the primary slots are set; any other format leaves them untouched.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264) 
            { 
                obj.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FallbackRtspStreamProvider); 
                obj.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(FallbackRtspStreamProvider); 
            } 
            else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) 
            { 
                obj.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FallbackRtspStreamProvider); 
                obj.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(FallbackRtspStreamProvider); 
            } 
            // The extra live and archive slots are set only when exactly two entries are passed;
            // with one entry, or with three or more, they stay untouched.
            if (subParams.Length == 2) 
            { 
                if (subParams[1].StreamFormat == VideoStreamFormats.H264) 
                { 
                    obj.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FallbackRtspStreamProvider); 
                    obj.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(FallbackRtspStreamProvider); 
                } 
                else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) 
                { 
                    obj.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FallbackRtspStreamProvider); 
                    obj.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(FallbackRtspStreamProvider); 
                } 
            } 
            return obj; 
        }; 
        c.SetDeviceParameters = null;
         
        b.RegisterDevType(c); 
        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo(); 
        mediaStream_RegInfo.DeviceTypeGuid = new Guid(Cam1301TypeId); 
        mediaStream_RegInfo.StreamFormat = VideoStreamFormats.MJPEG; 
        mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.Http; 
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream; 
        // Each Capabilities parameter array is new, with two default elements, and none of them is
        // filled here.
        mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2]; 
        mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2]; 
        b.RegisterMediaStreamInfo(mediaStream_RegInfo); 
        MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo(); 
        mediaStream_RegInfo2.DeviceTypeGuid = new Guid(Cam1301TypeId); 
        mediaStream_RegInfo2.StreamFormat = VideoStreamFormats.H264; 
        mediaStream_RegInfo2.ConnectionType = NetworkConnectionTypes.Http; 
        mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream; 
        mediaStream_RegInfo2.Capabilities.SupportedExtraParameters = new DeviceParameters[2]; 
        mediaStream_RegInfo2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2]; 
        b.RegisterMediaStreamInfo(mediaStream_RegInfo2); 
    } 
    /// <summary>
    /// Runs before the first instance is created or a static field is read, so the table is ready
    /// when RegisterCam1320 and RegisterCam1301 look up names; it also registers each GUID and name
    /// with DeviceTypeRegistry.
    /// </summary>
    static SurveonDevicePlugin() 
    { 
        ModelNamesByGuid = new Dictionary<Guid, string>(); 
        ModelNamesByGuid.Add(new Guid(Cam1320TypeId), "CAM-1320,3351,4311"); 
        ModelNamesByGuid.Add(new Guid(Cam1301TypeId), "CAM-1301"); 
        foreach (Guid key in ModelNamesByGuid.Keys) { DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]); } 
    }

    public Guid Id 
    { 
        get 
        { 
            // A new Guid is built on each read, but always with the same value, so the plugin id
            // stays stable.
            return new Guid("2E90C300-1E03-406A-A288-DAD5C276926A"); 
        } 
    } 

    public string Name 
    { 
        get 
        { 
            return BrandName; 
        }
    } 
    public string SoftwareName 
    { 
        get 
        { 
            return "Macroscop"; 
        }
    }

    /// <summary>
    /// The log manager is set before either model is registered, and 1320 is registered before
    /// 1301.
    /// </summary>
    public void Initialize(IPluginHost host) 
    { 
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterCam1320(host);
        RegisterCam1301(host); 
    }

    /// <summary>
    /// Registers the device type, then MJPEG, Jpeg and H264 media stream entries over TCP; only
    /// Jpeg and H264 list MotionDetection, the same formats for which the factory sets a motion
    /// provider.
    /// </summary>
    private void RegisterCam1320(IPluginHost b) 
    { 
        DevType_RegInfo c = new DevType_RegInfo(); 
        c.DeviceTypeGuid = new Guid(Cam1320TypeId); 
        c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid]; 
        c.DevTypeBrandName = BrandName; 
        c.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(BrandName), null, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); 
        c.Capabilities = DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions; 
        // H264 uses ValidatedMotionStreamProvider and Jpeg uses MotionStreamProvider for both the
        // stream slot and MotionDetection, while MJPEG sets only the stream slot. The second entry
        // is read only when exactly two are passed, and it is handled after the first, so it can
        // overwrite MotionDetection: a Jpeg first entry with an H264 second ends with
        // ValidatedMotionStreamProvider there, while an MJPEG second entry keeps the first entry's
        // choice.
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) { CameraService obj = new CameraService(conParam, subParams); if (subParams[0].StreamFormat == VideoStreamFormats.H264) { obj.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(ValidatedMotionStreamProvider); obj.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(ValidatedMotionStreamProvider); } else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) { obj.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FallbackRtspStreamProvider); } else if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg) { obj.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MotionStreamProvider); obj.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionStreamProvider); } if (subParams.Length == 2) { if (subParams[1].StreamFormat == VideoStreamFormats.H264) { obj.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(ValidatedMotionStreamProvider); obj.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(ValidatedMotionStreamProvider); } else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) { obj.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FallbackRtspStreamProvider); } else if (subParams[1].StreamFormat == VideoStreamFormats.Jpeg) { obj.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MotionStreamProvider); obj.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionStreamProvider); } } return obj; };
        c.SetDeviceParameters = null;
        b.RegisterDevType(c);

        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
        mediaStream_RegInfo.DeviceTypeGuid = new Guid(Cam1320TypeId);
        mediaStream_RegInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        // MJPEG is offered for the primary and extra streams only, not for MotionDetection.
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream;
        mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(mediaStream_RegInfo);
        MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo();
        mediaStream_RegInfo2.DeviceTypeGuid = new Guid(Cam1320TypeId);
        mediaStream_RegInfo2.StreamFormat = VideoStreamFormats.Jpeg;
        mediaStream_RegInfo2.ConnectionType = NetworkConnectionTypes.Tcp;
        mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream|ChannelStreamTypes.MotionDetection;
        mediaStream_RegInfo2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_RegInfo2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(mediaStream_RegInfo2);

        MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo();
        mediaStream_RegInfo3.DeviceTypeGuid = new Guid(Cam1320TypeId);
        mediaStream_RegInfo3.StreamFormat = VideoStreamFormats.H264;
        mediaStream_RegInfo3.ConnectionType = NetworkConnectionTypes.Tcp;
        mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream|ChannelStreamTypes.MotionDetection;
        mediaStream_RegInfo3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_RegInfo3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(mediaStream_RegInfo3);
    } 
} 
