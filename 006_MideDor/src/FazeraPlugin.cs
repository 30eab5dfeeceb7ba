/*
 * Registers one PTZ-capable camera model with the host. The static constructor adds its GUID and
 * display name to modelNames and the DeviceTypeRegistry, and Initialize points LogFacade at the
 * host's camera log manager before calling RegisterDevice. RegisterDevice first registers the
 * device type: brand, model, capabilities, a discovery kit with default credentials, two external
 * ports and a factory that maps channel stream types to substream classes. It then registers an
 * RTSP MPEG-4 media stream description under the same GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Discovery;

public class FazeraPlugin : Gardalor.IPlugin
{
    //zipCAM AIR
    public const string FazeraDeviceTypeGuid = "F52C5134-78CB-401C-A0DF-9C2723C5A38E";
    public const string BrandName = "Fazera";

    /// <summary>
    /// Keyed by device type GUID and filled only by the static constructor, which runs before any
    /// other member of the class is used, so the lookup in RegisterDevice always finds its entry.
    /// </summary>
    public static Dictionary<Guid, string> modelNames = new Dictionary<Guid, string>();

    static FazeraPlugin()
    {
        modelNames.Add(new Guid(FazeraDeviceTypeGuid), "zIPCam AIR(22-720, 30-1080)");

        foreach (Guid k in modelNames.Keys)
            DeviceTypeRegistry.RegisterModel(k, modelNames[k]);
    }

    #region IPlugin Members

    public Guid Id
    {
        // A new Guid is parsed from the same literal on every read, so the plugin identity never
        // changes between calls.
        get { return new Guid("37319C3F-BF1D-446F-9F9F-6DD7819E7E0E"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        // The log manager is assigned before registration, so LogFacade is already set when the
        // host starts calling the delegates registered below.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }

    private void RegisterDevice(Gardalor.IPluginHost host)
    {
        DevType_RegInfo i = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(FazeraDeviceTypeGuid),
            GetDiscoveryKit = new GetDiscoveryKitDelegate(
            delegate()
            {
                // Each call builds a fresh DiscoveryKit whose credential uses the user name admin.
                DiscoveryKit p = new DiscoveryKit();
                p.AuthInformation = new NetworkCredential("admin", "");
                return p;
            })
        };
        i.DevTypeBrandName = BrandName;
        // A GUID missing from modelNames would throw KeyNotFoundException here; the static
        // constructor has already added this one.
        i.DevTypeModelName = modelNames[i.DeviceTypeGuid];

        i.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.Video;

        // Besides the default port, the Caldabex detection port is exposed for this device.
        i.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, CaldabexAlertPlugin.CaldabexPortDescriptor };

        // Called for each connection. The detection substream always takes MdStream and
        // DefaultSubStream takes Primary, while ExtraStream is filled only when exactly two
        // substream parameter sets arrive. For example, one set yields Primary and MdStream only.
        i.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService d = new CameraService(conParam, subParams);

            d.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
            d.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(DefaultSubStream);
            d.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(DefaultSubStream);

            if (subParams.Length == 2)
            {
                d.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(DefaultSubStream);
                d.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(DefaultSubStream);
            }

            return d;
        };

        host.RegisterDevType(i);

        MediaStream_RegInfo j = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(FazeraDeviceTypeGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        j.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;

        MediaStream_RegInfo l = j;
        host.RegisterMediaStreamInfo(l);
    }   
    #endregion
}
