/*
 * Registers one ProfVideo device type with the host, declared as supporting PTZ and sound output,
 * along with one H264-over-RTP media stream entry for it. The static constructor passes each model
 * name in ModelNamesByGuid to DeviceTypeRegistry when the class is first used. Initialize sets the
 * shared log manager first and then calls RegisterDevices. RegisterDevices fills the device type
 * info with a factory delegate that builds one CameraService per connection. That service maps
 * stream kinds to PvCamVideoDecoder only for sub-streams that are H264.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Basic.Utils.Threading;

public class ProfVideoPlugin : Gardalor.IPlugin
{
    public const string ProfVideoGuid = "33B99607-1B8E-4244-86F4-61FB2C3DBFE4";

    public const string BRAND_NAME = "ProfVideo";

    /// <summary>
    /// Maps each device type guid to its model display name; RegisterDevices looks up ProfVideoGuid
    /// here, so removing that entry makes the Dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>()
    {
        { new Guid(ProfVideoGuid), "PV-IPxx"}
    };

    static ProfVideoPlugin()
    {
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    /// <summary>
    /// Identifies the plugin itself and is distinct from ProfVideoGuid; a new but equal Guid is
    /// returned on every read.
    /// </summary>
    public Guid Id { get { return new Guid("AC78DD20-9861-438D-BD27-49187730E57D"); } }
    public string Name { get { return BRAND_NAME; } }

    public string ProviderName { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDevices(host);
    }

    private void RegisterDevices(IPluginHost b)
    {
        DevType_RegInfo d = new DevType_RegInfo();
        d.DeviceTypeGuid = new Guid(ProfVideoGuid);
        d.DevTypeModelName = ModelNamesByGuid[d.DeviceTypeGuid];
        d.DevTypeBrandName = BRAND_NAME;
        d.Capabilities =
            DevType_Capabilities.RESERVED              | // reserved bit
            DevType_Capabilities.Ptz           | // device supports PTZ control
            DevType_Capabilities.OutputSound;    // device supports audio playback

        d.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        d.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            CameraService pvc = new CameraService(conParam, subParams);

            // The first sub-stream is indexed without a length check; if it is not H264, no
            // primary class is assigned at all.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
            {
                pvc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(PvCamVideoDecoder);
                pvc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(PvCamVideoDecoder);
            }

            // The extra pair is mapped only when exactly two sub-streams arrive and the second is
            // H264; with one sub-stream, or with three, Extra and ExtraArchive stay unmapped.
            if (subParams.Length == 2 && subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
            {
                pvc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(PvCamVideoDecoder);
                pvc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(PvCamVideoDecoder);
            }

            return pvc;
        };

        b.RegisterDevType(d);


        // Linked to the device type above through the same guid, and registered after it.
        MediaStream_RegInfo m = new MediaStream_RegInfo();
        m.DeviceTypeGuid = new Guid(ProfVideoGuid);
        m.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        m.ConnectionType = NetworkConnectionTypes.RTP;
        m.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream;

        b.RegisterMediaStreamInfo(m);
    }
}
