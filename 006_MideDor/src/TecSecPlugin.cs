/*
 * Registers two camera models under one brand. The static constructor records both names in the
 * shared model registry. Initialize sets the log manager, registers one model inline, and hands
 * the other to TECSEC_c.RegisterCameraType. The inline registration builds a camera service for
 * each connection, with camera and light controllers and several sub-stream types, and adds the
 * extra streams only when there are exactly two sub-stream parameter sets. It then declares two
 * media formats for that model, MJPEG over UDP and H264 over TCP or HTTP, with the same stream
 * types.
 */
using System;
using System.Collections.Generic;


using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;




using System.ServiceModel.Discovery;

using MideDor.DevCon.DevConDiscovery;
using MideDor.DevCon.Dynacolor.IO;


using VSCAM = MideDor.Manufacturers.VSCAM;
using MideDor.DevCon.VSCAM;

// ---------- регистратор ----------
public class TecSecPlugin : IPlugin
{ 
    public const String E3Guid = "72B9FAE3-8B59-4057-A261-98E5A325C5F8";
    public const String H4H5Guid = "7EEDBCE3-108D-4FDF-92E6-E3468BBF23DF";
    public const String BrandName = "TecSec";
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    // зарегистрировать TecSec
    private static void RegisterTecSec(IPluginHost host)
    {
        Guid devTypeNetGuid = new Guid(H4H5Guid);
        // The name comes from ModelNames, which the static constructor fills; the last argument is
        // passed as null.
        TECSEC_c.RegisterCameraType(host, devTypeNetGuid, BrandName, ModelNames[devTypeNetGuid], null);
    }
  
    static TecSecPlugin()
    {
        ModelNames.Add(new Guid(E3Guid), "xx-E3");
        // One entry covers two model names in a single display string.
        ModelNames.Add(new Guid(H4H5Guid), "xx-H4, xx-H5");

        foreach (Guid g in ModelNames.Keys)
        {
            // установить описание моделей
            DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
        }
    }

    // идентификатор источника
    public Guid Id
    {
        get { return new Guid("1BF6D3DF-AF14-49B7-BC3A-311F65CC7561"); }
    }

    // название источника
    public String Name 
    { 
        get { return BrandName;} 
    }

    // производитель
    public String SoftwareVendor
    {
        get { return "Macroscop"; }
    }
    
    // инициализация источника
    public void Initialize(IPluginHost host) 
    {
        // Assigned before either registration, so the log manager is already in place while they
        // run.
        LogFacade.LogManager = host.GetCamerasLogManager();

        GetTecSecXRegInfo(host);    

        RegisterTecSec(host);
    }

    private void GetTecSecXRegInfo(IPluginHost host)
    {      
        var TecSecX = new DevType_RegInfo();

        TecSecX.DeviceTypeGuid = new Guid(E3Guid);
        TecSecX.DevTypeModelName = ModelNames[TecSecX.DeviceTypeGuid];
        TecSecX.DevTypeBrandName = BrandName;
        TecSecX.Capabilities = DevType_Capabilities.CreatePTZCamera | DevType_Capabilities.CreatePPZCamera | DevType_Capabilities.CreateIoDevice | DevType_Capabilities.CameraControl | DevType_Capabilities.LightControl;
        TecSecX.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortDescriptors.TcpPort };
  
        // Runs once per connection; both controllers are built from that connection's parameters,
        // and one GenericSubStream type serves primary video, sound and sound output.
        TecSecX.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraServiceProvider sc = new CameraServiceProvider(conParam, subParams);
            
            sc.CameraController = new TecsecCamera(conParam);
            sc.LightController = new TecsecLight(conParam);

            sc.SubStreamTypes[ChannelStreamTypes.ExtraParametersInterface] = typeof(Dynacolor_IO_SubStream);
            sc.SubStreamTypes[ChannelStreamTypes.SoundOutput] = typeof(GenericSubStream);
            sc.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(GenericSubStream);
            sc.SubStreamTypes[ChannelStreamTypes.Sound] = typeof(GenericSubStream);
            
            // Extra and extra-archive streams are mapped only for exactly two parameter sets; with
            // one, or with three or more, those stream types get no sub-stream.
            if (subParams.Length == 2)
            {
                sc.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(GenericSubStream);
                sc.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(GenericSubStream);
            }
            
            return sc; 
        };

        host.RegisterDevType(TecSecX);

        // Capabilities = { ... } is a nested object initializer: it sets properties on the object
        // that MediaStream_RegInfo already holds rather than replacing it, so that object must
        // exist after construction.
        host.RegisterMediaStreamInfo(
        new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(E3Guid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities = 
            {
                SupportedStreamTypes =
                      ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.Sound
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.SoundOutput
                    | ChannelStreamTypes.ExtraParametersInterface,

                SupportedExtraParameters = new DeviceParameters [2],
                SupportedDeviceParameters = new DeviceParameters [2]
            }
        });

        // Same stream types and parameter arrays as the MJPEG entry; only the format and the
        // connection types differ, which gives the model two registered formats.
        host.RegisterMediaStreamInfo(
        new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(E3Guid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = 
                      ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.Sound
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.SoundOutput
                    | ChannelStreamTypes.ExtraParametersInterface,

                SupportedExtraParameters = new DeviceParameters [2],
                SupportedDeviceParameters = new DeviceParameters [2]
            }
        });

    }
}
