/*
 * Registers one video-only HTTP camera model with the host. The static constructor records its
 * GUID and model name in modelNames and the DeviceTypeRegistry. Initialize sets LogFacade's log
 * manager, then registers the device type and afterwards an MPEG-4 media stream description for
 * the same GUID. Both the Primary and ExtraStream channels are served by IpCamHttpStream, which
 * picks its CGI path from each substream's StreamType.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class WisionPlugin : Gardalor.IPlugin
{
    //WS-A5P201
    public const string WisionDeviceTypeGuid = "C9854600-3F4E-489D-8E3F-3CD1E75A73E1";
    public const string BrandName = "Wision";

    /// <summary>
    /// Filled only by the static constructor, which runs before any other member is used, so the
    /// lookup in RegisterDevice finds the entry.
    /// </summary>
    public static Dictionary<Guid, string> modelNames = new Dictionary<Guid, string>();

    static WisionPlugin()
    {
        modelNames.Add(new Guid(WisionDeviceTypeGuid), "WS-A5P201");

        foreach (Guid k in modelNames.Keys)
            DeviceTypeRegistry.RegisterModel(k, modelNames[k]);
    }

    #region IPlugin Members

    public Guid Id
    {
        get { return new Guid("C36BAC85-3DB6-432B-AFDC-F4D428CC424F"); }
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
        // Assigned before registration, so LogFacade is set by the time the host calls the
        // registered camera service factory.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }
   

    private void RegisterDevice(Gardalor.IPluginHost host)
    {
        DevType_RegInfo i = new DevType_RegInfo();
        i.DeviceTypeGuid = new Guid(WisionDeviceTypeGuid);
        // This lookup would throw KeyNotFoundException for a GUID that the static constructor did
        // not add.
        i.DevTypeModelName = modelNames[i.DeviceTypeGuid];
        i.DevTypeBrandName = BrandName;

        // Only the Video flag is declared, so the host is not told of PTZ control for this model.
        i.Capabilities = DevType_Capabilities.Video;

        // Called for each connection. Both channel types map to the same class, which builds the
        // main or secondary URL from its own substream parameters.
        i.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService d = new CameraService(conParam, subParams);
            d.StreamClasses[ChannelStreamTypes.Primary] = typeof(IpCamHttpStream);
            d.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(IpCamHttpStream);
            d.StreamClasses[ChannelStreamTypes.Primary] = typeof(IpCamHttpStream);
            d.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(IpCamHttpStream);
            return d;
        };

        host.RegisterDevType(i);

        MediaStream_RegInfo e = new MediaStream_RegInfo();
        e.DeviceTypeGuid = new Guid(WisionDeviceTypeGuid);
        e.StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
        // An HTTP connection type, matching the HTTP stream class used for both channels.
        e.ConnectionType = NetworkConnectionTypes.Http;
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        // Both arrays have two slots, each left at the default value of DeviceParameters.
        e.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

        e.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(e);
    }
    #endregion
}
