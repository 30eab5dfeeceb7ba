/*
 * Registers two Expert camera models with the plugin host. The static constructor puts both model
 * names into ModelNames and DeviceTypeRegistry, and Initialize then registers the ES model
 * followed by the ED model. Each registration builds a DevType_RegInfo with capabilities, the
 * default port and a camera-service factory that maps stream kinds to PortDiscoveryStream. It then
 * adds MJPEG and MPEG4 stream descriptions over RTSP. Only the ES model's services get a PTZ
 * controller, and neither registration supplies a discovery kit.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

public class ExpertPlugin : IPlugin
{
    public Guid Id
    {
        get { return new System.Guid(ExpertPlugin.CONST_GUID); }
    }

    public string Name
    {
        get { return ExpertPlugin.MODEL_BRAND_NAME; }
    }

    public string ProductFamily
    {
        get { return "Macroscop"; }
    }

    #region DATA
    private const string CONST_GUID = "A2A37D73-AEDF-4250-BEC6-5088A9FBC000";

    public const string MODEL_BRAND_NAME = "Expert";

    /// <summary>
    /// Keyed by model type GUID. Both registration methods look up their model name here, so the
    /// static constructor must add every GUID they use, or the lookup throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    #endregion

    /// <summary>
    /// Runs once before the class is first used, and Add throws on a repeated GUID. The ES entry's
    /// name contains a comma but stays a single string.
    /// </summary>
    static ExpertPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(EsDeviceTypeId), "ES,ENS-241Z12N");
        ModelNames.Add(new Guid(EdDeviceTypeId), "ED10-77-V16");
        foreach (Guid typeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeId, ModelNames[typeId]);
        }
    }

    /// <summary>
    /// Registers the ES model first, then the ED model. Both read ModelNames, which the static
    /// constructor has already filled.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        InitModelType_es_ens_241z12n(host);
        InitModelType_ed1077(host);
    }

    #region 5
    public const string EsDeviceTypeId = "730E8BB9-7B1C-4C19-8AE0-853D93CD1BA6";

    private void InitModelType_es_ens_241z12n(IPluginHost host)
    {
        var dev_info = new DevType_RegInfo();
        dev_info.DeviceTypeGuid = new Guid(EsDeviceTypeId);
        dev_info.DevTypeModelName = ModelNames[dev_info.DeviceTypeGuid];
        dev_info.DevTypeBrandName = ExpertPlugin.MODEL_BRAND_NAME;
        dev_info.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DevType_DoHaveConfigurableParameters |
                                DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters | DevType_Capabilities.ExtendedParameters;
        dev_info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // For each connection, Primary and PrimarySecondary always map to PortDiscoveryStream, and
        // ExtraStream is added only when exactly two sub-parameters arrive. The PTZ driver is
        // built from the same connection parameters as the streams.
        dev_info.GetCameraService = (conParam, subParams) =>
        {
            var midedor = new CameraService(conParam, subParams);
            midedor.PtzController = new CameraStreaming.PtzControlDriver(conParam);
            midedor.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortDiscoveryStream);
            midedor.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PortDiscoveryStream);
            if (subParams.Length == 2)
            {
                midedor.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PortDiscoveryStream);
                midedor.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PortDiscoveryStream);
            }

            return midedor;
        };
        host.RegisterDevType(dev_info);

        // Two descriptions follow, MJPEG then MPEG4, both over RTSP and both offering Primary,
        // ExtraStream and PrimarySecondary. Unlike the Dallmeier and Grundig registrations, no
        // parameter arrays are set.
        var info_mp4 = new MediaStream_RegInfo();
        info_mp4.DeviceTypeGuid = new Guid(EsDeviceTypeId);
        info_mp4.StreamFormat = VideoStreamFormats.MJPEG;
        info_mp4.ConnectionType = NetworkConnectionTypes.Rtsp;
        info_mp4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        host.RegisterMediaStreamInfo(info_mp4);

        var info_mjpeg = new MediaStream_RegInfo();
        info_mjpeg.DeviceTypeGuid = new Guid(EsDeviceTypeId);
        info_mjpeg.StreamFormat = VideoStreamFormats.MPEG4;
        info_mjpeg.ConnectionType = NetworkConnectionTypes.Rtsp;
        info_mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        host.RegisterMediaStreamInfo(info_mjpeg);
    }
    #endregion

    #region 9
    public const string EdDeviceTypeId = "89611FD6-E3A8-4C28-9001-807B286396E7";
    private void InitModelType_ed1077(IPluginHost host)
    {
        var dev_info = new DevType_RegInfo();
        dev_info.DeviceTypeGuid = new Guid(EdDeviceTypeId);

        dev_info.DevTypeModelName = ModelNames[dev_info.DeviceTypeGuid];
        dev_info.DevTypeBrandName = ExpertPlugin.MODEL_BRAND_NAME;
        // The ED model uses the ES model's flags without ExtendedParameters.
        dev_info.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DevType_DoHaveConfigurableParameters | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters;
        dev_info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // The stream mapping is the same as the ES model's, but no PtzController is assigned, so
        // these services get none from this code.
        dev_info.GetCameraService = (conParam, subParams) =>
        {
            var midedor = new CameraService(conParam, subParams);
            midedor.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortDiscoveryStream);
            midedor.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PortDiscoveryStream);
            if (subParams.Length == 2)
            {
                midedor.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PortDiscoveryStream);
                midedor.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PortDiscoveryStream);
            }
            return midedor;
        };
        host.RegisterDevType(dev_info);

        // These stream descriptions mirror the ES model's apart from the type GUID.
        var info_mp4 = new MediaStream_RegInfo();
        info_mp4.DeviceTypeGuid = new Guid(EdDeviceTypeId);
        info_mp4.StreamFormat = VideoStreamFormats.MJPEG;
        info_mp4.ConnectionType = NetworkConnectionTypes.Rtsp;
        info_mp4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        host.RegisterMediaStreamInfo(info_mp4);

        var info_mjpeg = new MediaStream_RegInfo();
        info_mjpeg.DeviceTypeGuid = new Guid(EdDeviceTypeId);
        info_mjpeg.StreamFormat = VideoStreamFormats.MPEG4;
        info_mjpeg.ConnectionType = NetworkConnectionTypes.Rtsp;
        info_mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        host.RegisterMediaStreamInfo(info_mjpeg);
    }
    #endregion
}
