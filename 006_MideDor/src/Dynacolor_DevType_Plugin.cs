/*
 * Plugin that registers two camera model families with the host. The static constructor puts each
 * model Guid and display name from BrandModelsName into DeviceTypeRegistry before any instance is
 * used. Initialize then calls the PT and DN registration classes with the brand name and those
 * same model names. Each Register call adds one device type entry, with capabilities, port
 * descriptors, a discovery kit factory and a camera service factory, and then H264, MPEG4 and
 * MJPEG media stream entries. The two families differ in the PTZ accessor, the stream classes and
 * the stream types allowed for MJPEG.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Plugin;
using Gardalor.Api;
using Gardalor.Core;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

using System.Net;
using System.Text.RegularExpressions;

using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.IpDevices.Alarms;

/// <summary>
/// Dynacolor driver
/// </summary>
public class EvcPlugin : IPlugin
{
    /// <summary>
    /// Id камер;
    /// </summary>
    const String DevTypeBrandName_Id = "ESVI";

    /// <summary>
    /// Id семейства камер EVC-PT-RR series;
    /// </summary>
    const String DevTypeModelName_EVC_PTRR_Id = "B14C9AA0-B8D3-4EA4-AE11-B66C5A329B22";

    /// <summary>
    /// Id семейства камер EVC-DN series;
    /// </summary>
    const String DevTypeModelName_EVC_DN = "E8A69892-EA34-4D82-A318-0D6DDE964813";

    /// <summary>
    /// Наименования камер;
    /// </summary>
    static readonly Dictionary<Guid, String> BrandModelsName = new Dictionary<Guid, String>() 
    { 
        {new Guid(DevTypeModelName_EVC_PTRR_Id),  "EVC-PT series"},
        {new Guid(DevTypeModelName_EVC_DN),       "EVC-DN series"}
    };

    #region Constructors and Initialize

    /// <summary>
    /// Runs once, before the first use of EvcPlugin, so both models are in the registry before any
    /// instance's Initialize registers their device types.
    /// </summary>
    static EvcPlugin()
    {
        foreach (Guid devTypeId in BrandModelsName.Keys)
        {
            // Keys and names come from the same dictionary that the Register methods index, so
            // both places agree on each Guid's name.
            DeviceTypeRegistry.RegisterModel(devTypeId, BrandModelsName[devTypeId]);
        };
    }

    #region IPlugin Members

    /// <summary>
    /// Id плагина - критерий уникальности;
    /// </summary>
    public Guid Id
    { get { return new Guid("4EB18A7A-A77B-4269-A0A9-FA8D04096464"); } }

    /// <summary>
    /// Имя плагина;
    /// </summary>
    public String Name
    { get { return DevTypeBrandName_Id; } }

    public String Description
    {
        get { return String.Empty; }
    }

    /// <summary>
    /// Инициализация плагина;
    /// </summary>
    /// <param name="host">Опорная система;</param>
    public void Initialize(IPluginHost host)
    {
        // Each family is registered separately. Both calls pass the same brand name and differ
        // only in model Guid and registration class.
        Register_EVC_PTRR(host);
        Register_EVC_DN(host);
    }

    /// <summary>
    /// Регистрация камер;
    /// </summary>
    /// <param name="host">Опорная система;</param>
    static void Register_EVC_PTRR(IPluginHost host)
    {
        Guid devTypeId = new Guid(DevTypeModelName_EVC_PTRR_Id);
        // The Guid is rebuilt from the constant string and used as the key into BrandModelsName.
        // The constant and the dictionary key must stay identical, or the lookup throws
        // KeyNotFoundException.
        EvcPtRegistration.Register(host, devTypeId, DevTypeBrandName_Id, BrandModelsName[devTypeId]);
    }

    /// <summary>
    /// Регистрация камер;
    /// </summary>
    /// <param name="host">Опорная система;</param>
    static void Register_EVC_DN(IPluginHost host)
    {
        Guid devTypeId = new Guid(DevTypeModelName_EVC_DN);
        EvcDnRegistration.Register(host, devTypeId, DevTypeBrandName_Id, BrandModelsName[devTypeId]);
    }

    #endregion IPlugin Members

    #endregion Constructors and Initialize
}

/// <summary>
/// Регистрация камер EVC-PT series;
/// </summary>
internal static class EvcPtRegistration
{
    /// <summary>
    /// Регистрация камер;
    /// </summary>
    /// <param name="host">Опорная система;</param>
    public static void Register(IPluginHost host, Guid devTypeId, string devTypeBrandName, string devTypeModelName)
    {
        #region DevType_RegInfo

        // Describes the PT device type: audio, PTZ, digital outputs and motion detection, plus the
        // default port and the ONVIF port from OnvifPorts.
        DevType_RegInfo devReg = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            DevTypeBrandName = devTypeBrandName,
            DevTypeModelName = devTypeModelName,
            Capabilities = (DevType_Capabilities.SupportsAudio | DevType_Capabilities.SupportsPTZ | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.MotionDetection),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            OnvifPorts.OnvifPort
        },
            GetDiscoveryKit = delegate()
            {
                // Each call builds a fresh kit that carries a fixed NetworkCredential as its auth
                // information.
                DiscoveryKit discoveryKit = new DiscoveryKit()
                {
                    AuthInformation = new NetworkCredential("admin", "admin")
                };

                // The brand name is used as a regular expression pattern and matched
                // case-insensitively, so any regex metacharacters in it would act as pattern
                // syntax.
                Regex devBrandRegex = new Regex(devTypeBrandName, RegexOptions.IgnoreCase);
                OnvifDeviceFinder deviceFinder = new OnvifDeviceFinder();
                // The verifier receives the brand pattern, the class-wide IPC attribute pattern
                // and the AnyAttributeMatched flag; the finder and verifier are then added to the
                // kit together.
                OnvifDeviceVerificator deviceVerifier = new OnvifDeviceVerificator(devBrandRegex, attributesRegex, RegexVerificationFlags.AnyAttributeMatched);
                discoveryKit.AddTools(deviceFinder, deviceVerifier);

                return discoveryKit;
            },
            GetCameraService = delegate(ConnectionParameters connParam, SubStreamParameters[] subStreamsParams)
            {
                // Camera control for PT goes through a PtzConfigSource built from the same
                // connection parameters as the service.
                CameraService camService = new CameraService(connParam, subStreamsParams)
                {
                    CameraAPIAccessor = new PtzConfigSource(connParam)
                };

                // Primary and AdditionalMain share VideoSubStreamSource, while Additional1 uses
                // CameraStreamProvider11.
                camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoSubStreamSource);
                camService.StreamClasses[ChannelStreamTypes.AdditionalMain] = typeof(VideoSubStreamSource);
                camService.StreamClasses[ChannelStreamTypes.Additional1] = typeof(CameraStreamProvider11);

                // ExtraStream and SubSub get a stream class only when exactly two sub-stream
                // parameter sets are passed; with one or three sets they are left unmapped.
                if (subStreamsParams.Length == 2)
                {
                    camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
                    camService.StreamClasses[ChannelStreamTypes.SubSub] = typeof(VideoSubStreamSource);
                }
                return camService;
            }
        };
        // The device type is registered before its media stream entries.
        host.RegisterDevType(devReg);

        #endregion DevType_RegInfo

        #region MediaStream_RegInfo

        // H264 is offered for all five stream types.
        MediaStream_RegInfo streamInfo_1 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.H264
        };

        streamInfo_1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AdditionalMain | ChannelStreamTypes.SubSub | ChannelStreamTypes.Additional1;
        host.RegisterMediaStreamInfo(streamInfo_1);

        MediaStream_RegInfo streamInfo_3 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.MPEG4
        };

        streamInfo_3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AdditionalMain | ChannelStreamTypes.SubSub | ChannelStreamTypes.Additional1;
        // Unlike the other two formats, MPEG4 goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat instead of being registered directly with the
        // host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfo_3);

        MediaStream_RegInfo streamInfo_4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.MJPEG
        };

        // For this family, MJPEG is limited to ExtraStream and SubSub.
        streamInfo_4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SubSub;
        host.RegisterMediaStreamInfo(streamInfo_4);

        #endregion
    }

    /// <summary>
    /// Static pattern shared by every discovery kit this class builds; its initializer runs before
    /// any code reads it.
    /// </summary>
    static readonly Regex attributesRegex = new Regex("IPC", RegexOptions.IgnoreCase);
}

/// <summary>
/// Регистрация камер EVC-DN series;
/// </summary>
internal static class EvcDnRegistration
{
    /// <summary>
    /// Регистрация камер;
    /// </summary>
    /// <param name="host">Опорная система;</param>
    public static void Register(IPluginHost host, Guid devTypeId, string devTypeBrandName, string devTypeModelName)
    {
        #region DevType_RegInfo

        // Same capabilities and port list as the PT registration.
        DevType_RegInfo devReg = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            DevTypeBrandName = devTypeBrandName,
            DevTypeModelName = devTypeModelName,
            Capabilities = (DevType_Capabilities.SupportsAudio | DevType_Capabilities.SupportsPTZ | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.MotionDetection),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            OnvifPorts.OnvifPort
        },
            GetDiscoveryKit = delegate()
            {
                // Discovery setup matches the PT registration step for step, with its own
                // credential, brand pattern and the IPC pattern.
                DiscoveryKit discoveryKit = new DiscoveryKit()
                {
                    AuthInformation = new NetworkCredential("admin", "admin")
                };

                Regex devBrandRegex = new Regex(devTypeBrandName, RegexOptions.IgnoreCase);
                OnvifDeviceFinder deviceFinder = new OnvifDeviceFinder();
                OnvifDeviceVerificator deviceVerifier = new OnvifDeviceVerificator(devBrandRegex, attributesRegex, RegexVerificationFlags.AnyAttributeMatched);
                discoveryKit.AddTools(deviceFinder, deviceVerifier);

                return discoveryKit;
            },
            GetCameraService = delegate(ConnectionParameters connParam, SubStreamParameters[] subStreamsParams)
            {
                // DN cameras use an OnvifPtzController, created with false as its second argument,
                // in place of PtzConfigSource.
                CameraService camService = new CameraService(connParam, subStreamsParams)
                {
                    CameraAPIAccessor = new OnvifPtzController(connParam, false)
                };

                // A single stream class fills every mapped slot except Additional1, which again
                // uses CameraStreamProvider11.
                camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(SeeComSnpRtspStream);
                camService.StreamClasses[ChannelStreamTypes.AdditionalMain] = typeof(SeeComSnpRtspStream);
                camService.StreamClasses[ChannelStreamTypes.Additional1] = typeof(CameraStreamProvider11);

                // As for PT, the extra slots are mapped only when exactly two sub-stream parameter
                // sets are passed.
                if (subStreamsParams.Length == 2)
                {
                    camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SeeComSnpRtspStream);
                    camService.StreamClasses[ChannelStreamTypes.SubSub] = typeof(SeeComSnpRtspStream);
                }
                return camService;
            }
        };
        host.RegisterDevType(devReg);

        #endregion DevType_RegInfo

        #region MediaStream_RegInfo

        MediaStream_RegInfo streamInfo_1 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.H264,
        };

        streamInfo_1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AdditionalMain | ChannelStreamTypes.SubSub | ChannelStreamTypes.Additional1;
        host.RegisterMediaStreamInfo(streamInfo_1);

        MediaStream_RegInfo streamInfo_3 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.MPEG4
        };

        streamInfo_3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AdditionalMain | ChannelStreamTypes.SubSub | ChannelStreamTypes.Additional1;
        // MPEG4 registration again depends on RegisterIfKnownFormat.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfo_3);

        MediaStream_RegInfo streamInfo_4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeId,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            StreamFormat = VideoStreamFormats.MJPEG
        };

        // Unlike PT, MJPEG is offered for all five stream types.
        streamInfo_4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AdditionalMain | ChannelStreamTypes.SubSub | ChannelStreamTypes.Additional1;
        host.RegisterMediaStreamInfo(streamInfo_4);

        #endregion MediaStream_RegInfo
    }

    /// <summary>
    /// This class's own copy of the IPC pattern, used by its discovery kits.
    /// </summary>
    static readonly Regex attributesRegex = new Regex("IPC", RegexOptions.IgnoreCase);        
}
