/*
 * Registers two device models under one brand. The static constructor records both names in the
 * shared model registry, and Initialize registers each model through DeviceRegistrar. The two
 * registrations are identical except for the alarm sub-stream type passed as the generic argument.
 * The camera service maps that type to the IO stream, and it maps LiveFrameSubStream to the
 * primary stream. Each model is also declared as H264 over TCP or UDP, with primary and IO
 * streams.
 */
using System;
using System.Collections.Generic;


using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;


using MideDor.DevCon.TFortis.Models.Teleport.Common.IO;
using MideDor.Manufacturers.Common;

using Teleport1 = MideDor.DevCon.TFortis.Models.Teleport.Teleport1;
using Teleport2 = MideDor.DevCon.TFortis.Models.Teleport.Teleport2;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;




//====================== Main Class ==========================================================

class TFortisPlugin : IPlugin
{
    private const string tfortisManufactureName = "TFortis";
    const string TeleportGuid1 = "57B93BD2-7802-4A6F-8C2F-8F38F862F3FF";    
    const string TeleportGuid2 = "FEB97AFA-4738-45E8-A737-F562CA89E8B6";

    private static readonly Dictionary<Guid, string> modelRegRegInfo = new Dictionary<Guid,string>();

    /// <summary>
    /// Runs once before the type is first used, so both lookups in Initialize find their names; a
    /// repeated GUID here would make Add throw.
    /// </summary>
    static TFortisPlugin()
    {
        modelRegRegInfo.Add(new Guid(TeleportGuid1), "TELEPORT-1");
        modelRegRegInfo.Add(new Guid(TeleportGuid2), "TELEPORT-2");

        foreach (Guid g in modelRegRegInfo.Keys)
        {
            DeviceTypeRegistry.RegisterModel(g, modelRegRegInfo[g]);
        }
    }

    public Guid Id
    {
        get { return new Guid("3C78BB26-5767-4A79-8BCD-CF79E3D7E70A"); }
    }

    public String Name { get { return tfortisManufactureName; } }

    public String SoftwareVendor { get { return string.Empty; } }

    public void Initialize(IPluginHost host)
    {
        GetModelById(host);
        GetModelById2(host);
    }
    
    
    private static void GetModelById(IPluginHost host)
    {
        Guid devTypeNetGuid = new Guid(TeleportGuid1);
        // The indexer throws KeyNotFoundException if the GUID is absent, so this relies on the
        // static constructor having added it.
        String modelName = modelRegRegInfo[devTypeNetGuid];

        DeviceRegistrar.RegisterDeviceType<Teleport1.IO.TFortisTeleport1AlarmSubStream>(host, devTypeNetGuid, tfortisManufactureName, modelName);        
    }

    private static void GetModelById2(IPluginHost host)
    {
        Guid devTypeNetGuid = new Guid(TeleportGuid2);
        String modelName = modelRegRegInfo[devTypeNetGuid];

        DeviceRegistrar.RegisterDeviceType<Teleport2.IO.TFortisTeleport2AlarmSubStream>(host, devTypeNetGuid, tfortisManufactureName, modelName);       
    }
}

//================================

class DeviceRegistrar
{
    /// <summary>
    /// The type parameter is never instantiated here; only its Type is stored in the camera service
    /// as the IO sub-stream.
    /// </summary>
    public static void RegisterDeviceType<TAlarmSubStream>(IPluginHost host, Guid devTypeNetGuid, String plugginName, String modelName)
    {
        DevType_RegInfo Pegasus1RegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeNetGuid,
            DevTypeModelName = modelName,
            DevTypeBrandName = plugginName,
            Capabilities = (DevType_Capabilities.Ptz | DevType_Capabilities.IODevice),

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.TcpPort },


            GetCameraService = (conParam, subParams) =>
            {
                CameraServiceProvider sc = new CameraServiceProvider(conParam, subParams);
                sc.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(LiveFrameSubStream);
                sc.SubStreamTypes[ChannelStreamTypes.IO] = typeof(TAlarmSubStream);
                
                return sc;
            }
        };
        host.RegisterDevType(Pegasus1RegInfo);

        // Called after the device type is registered; declares only H264, over TCP or UDP, for the
        // primary and IO streams.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host,
            devTypeNetGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264 },
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp,
            new MediaStream_Capabilities()
            { 
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.IO
            });
    }
}
