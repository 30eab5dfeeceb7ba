/*
 * Registers the Satvision SVI series camera type with the plugin host. A static constructor
 * records the model name in a GUID-keyed table and in DeviceTypeRegistry. Initialize then connects
 * camera logging and registers two descriptions under the same type GUID: a device description and
 * a media stream description. The device description carries two factories that the host calls
 * later. One builds a discovery kit with default login credentials, and the other builds a
 * CameraService that maps each channel stream type to the class that serves it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin19 : IPlugin
{
    public const string DeviceTypeGuidText = "E711A0BC-2B50-4E62-A4CB-DFE9628E7482";

    public const string BrandName = "Satvision";

    /// <summary>
    /// Filled once by the static constructor before any instance exists. RegisterDeviceTypes looks
    /// the model name up here, so the GUID key must already be present.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    static MacroscopPlugin19()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();

        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "SVI series");

        // Registers every table entry with DeviceTypeRegistry. With the single entry added above,
        // this is one RegisterModel call.
        foreach (var deviceTypeGuid in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNamesByGuid[deviceTypeGuid]);
        }
    }

    public Guid Id
    {
        get { return new Guid("759D27B2-A74A-484D-BECE-10ABB289AE34"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string ProductName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Logging is connected before registration, so anything logged during or after
        // registration goes to the host's camera log.
        LogFacade.LogManager = host.GetCamerasLogManager();
        this.RegisterDeviceTypes(host);
    }

    private void RegisterDeviceTypes(IPluginHost b)
    {
        var camDevType = new DevType_RegInfo
        {
            GetDiscoveryKit = delegate()
            {
                // A new kit is built on every call, so each discovery run gets its own credentials
                // object.
                var discoveryKit = new DiscoveryKit();
                // Коды для доступа к Vidigi-S камерам
                discoveryKit.AuthInformation = new NetworkCredential("admin", "123456");
                return discoveryKit;
            }
        };

        camDevType.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // Reads the name the static constructor stored, here SVI series. A GUID that is missing
        // from the table would throw KeyNotFoundException.
        camDevType.DevTypeModelName = ModelNamesByGuid[camDevType.DeviceTypeGuid];
        camDevType.DevTypeBrandName = BrandName;
        camDevType.Capabilities = DevType_Capabilities.PTZ 
            | DevType_Capabilities.GetCameraParamsMethodImplemented 
            | DevType_Capabilities.DeviceParamsSupport;
        camDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> 
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            LtvCameraPlugin.DataPortDescriptor
        };
        // Vidigi-S поддерживает двухстороннюю аудиосвязь через G.711 A-law
        camDevType.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
        
        // The host calls this per connection, and each call builds a new CameraService from that
        // connection's parameters.
        camDevType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService camService = new CameraService(conParam, subParams);

            // Для SubStreamType.Archive и SubStreamType.HiddenArchive
            camService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx.LTV_ICDMx_Exxx_ServiceSubStream);
            camService.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx.LTV_ICDMx_Exxx_ServiceSubStream);
            camService.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx.LTV_ICDMx_Exxx_ServiceSubStream);
            
            // Оригинальный подпоток
            camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamSource4);

            // Вторичный поток
            camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamSource4);

            // Если оба подпотока включены, то для них указываем потоки перетранслятора.
            if (subParams.Length == 2)
            {
                // Length is read directly, so the host must pass a non-null array. With only one
                // substream enabled, the relay stream types stay unmapped.
                camService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamSource4);
                camService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamSource4);
            }

            return camService;
        };

        b.RegisterDevType(camDevType);

        // Uses the same type GUID as camDevType, so the host can tie this stream format and
        // connection type to the device registered above.
        var streamRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg2000,
            ConnectionType = NetworkConnectionTypes.HttpWithRtsp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream 
                    | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream 
                    | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.SecondaryArchive | ChannelStreamTypes.SecondaryArchive,
            }
        };

        b.RegisterMediaStreamInfo(streamRegInfo);
    }
}
