/*
 * Registers the Corum device type and its stream formats with the plugin host. The static
 * constructor fills DeviceModels with a single GUID-to-model entry and registers each entry with
 * DeviceTypeRegistry. Initialize first sets the log manager and then calls RegisterDeviceTypes.
 * That method describes the device: brand-name discovery, a camera-service factory that maps
 * stream types to provider classes according to the substream formats, and a delegate that applies
 * camera settings. It then registers two media-stream descriptions, MPEG4 and Jpeg, which differ
 * only in format.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class CorumPlugin : Gardalor.IPlugin
{
    #region Constants

    /// <summary>
    /// This GUID is the key in DeviceModels and the device type of both stream registrations;
    /// RegisterDeviceTypes looks up the model name by this value, so it must remain a key in that
    /// dictionary.
    /// </summary>
    public const string DeviceTypeGuidText = "26209F25-0964-4A77-8003-059C0576F044";
    public const string BrandName = "Corum";

    #endregion

    #region Fields

    /// <summary>
    /// This is filled once by the static constructor and read by RegisterDeviceTypes.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModels;

    #endregion

    #region Constructors

    /// <summary>
    /// Runs once, before the type is first used, so the model is registered before Initialize can
    /// run.
    /// </summary>
    static CorumPlugin()
    {
        DeviceModels = new Dictionary<Guid, string>();
        DeviceModels.Add(new Guid(DeviceTypeGuidText), "CS-xxx");

        foreach (var dev in DeviceModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(dev, DeviceModels[dev]);
        }
    }

    #endregion

    #region Properties

    public Guid Id
    {
        // Constructs a new Guid on every read, but the value is always the same.
        get { return new Guid("C50D08D4-B4D5-48F5-8F27-8CDCEC600758"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string SeriesName
    {
        get { return "LtvGorizont"; }
    }

    #endregion

    #region Methods

    private void RegisterDeviceTypes(IPluginHost host)
    {
        var brandInfo = new DevType_RegInfo();
        // The kit is built each time the delegate is invoked; its regex matches the brand name
        // anywhere in the text, ignoring case.
        brandInfo.GetDiscoveryKit = delegate
        {
            var kit = new DeviceDiscoveryKit(
                new Regex(BrandName, RegexOptions.IgnoreCase),
                   null,
                   null,
                   default(RegexVerificationFlags));

            return kit;
        };

        brandInfo.DeviceTypeGuid = new Guid(CorumPlugin.DeviceTypeGuidText);
        // Throws KeyNotFoundException if DeviceTypeGuidText is ever removed from DeviceModels.
        brandInfo.DevTypeModelName = DeviceModels[brandInfo.DeviceTypeGuid];
        brandInfo.DevTypeBrandName = BrandName;

        brandInfo.Capabilities = DevType_Capabilities.OutputSound | DevType_Capabilities.DevType_DoHaveMultipleChannels;
        brandInfo.GetCameraService = (conParam, subParams) =>
        {
            var devType = new CameraService(conParam, subParams);
            // PrimarySecondary and ExtraArchiveStream always use the audio provider, whatever the
            // video formats are.
            devType.StreamTypeMap[ChannelStreamTypes.PrimarySecondary] = typeof(CorumAudioStream);
            devType.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] = typeof(CorumAudioStream);

            // Requires at least one substream. A first substream that is neither MPEG4 nor Jpeg
            // leaves MainStream and Primary unmapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                devType.StreamTypeMap[ChannelStreamTypes.MainStream] = typeof(VideoStreamProvider);
                devType.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(VideoStreamProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
            {
                devType.StreamTypeMap[ChannelStreamTypes.MainStream] = typeof(H264CameraSource);
                devType.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(H264CameraSource);
            }

            // Only exactly two substreams are handled. Primary is reassigned here, so the second
            // substream's format wins; for example, MPEG4 then Jpeg maps Primary to
            // H264CameraSource.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    devType.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(VideoStreamProvider);
                    devType.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(VideoStreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
                {
                    devType.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(H264CameraSource);
                    devType.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(H264CameraSource);
                }
            }

            return devType;
        };

        // Always returns true; a format other than MPEG4 or Jpeg applies no settings.
        brandInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                VideoStreamProvider.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Jpeg)
            {
                H264CameraSource.SetCameraSettings(conParams, subParams);
            }
            return true;
        };

        host.RegisterDevType(brandInfo);


        var mpeg4StreamInfo = new MediaStream_RegInfo();
        mpeg4StreamInfo.DeviceTypeGuid = new Guid(CorumPlugin.DeviceTypeGuidText);
        mpeg4StreamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4StreamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                          | ChannelStreamTypes.PrimarySecondary
                                                          | ChannelStreamTypes.MainStream
                                                          | ChannelStreamTypes.ExtraStream
                                                          | ChannelStreamTypes.ExtraArchiveStream;
        // Both parameter arrays have two entries. The extra-parameter entries keep the enum's
        // default value, while each device-parameter entry allows bitrate and quality.
        mpeg4StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4StreamInfo.Capabilities.SupportedDeviceParameters = 
            new DeviceParameters[]{DeviceParameters.Bitrate | DeviceParameters.QualityParameter, DeviceParameters.Bitrate | DeviceParameters.QualityParameter};
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);

        // Identical to the MPEG4 registration except for StreamFormat.
        var jpegStreamInfo = new MediaStream_RegInfo();
        jpegStreamInfo.DeviceTypeGuid = new Guid(CorumPlugin.DeviceTypeGuidText);
        jpegStreamInfo.StreamFormat = VideoStreamFormats.Jpeg;
        jpegStreamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        jpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                         | ChannelStreamTypes.PrimarySecondary
                                                         | ChannelStreamTypes.MainStream
                                                         | ChannelStreamTypes.ExtraStream
                                                         | ChannelStreamTypes.ExtraArchiveStream;
        jpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        jpegStreamInfo.Capabilities.SupportedDeviceParameters = 
            new DeviceParameters[]{DeviceParameters.Bitrate | DeviceParameters.QualityParameter, DeviceParameters.Bitrate | DeviceParameters.QualityParameter};
        host.RegisterMediaStreamInfo(jpegStreamInfo);
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before registration, so anything logged during registration goes
        // to the host's camera log.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceTypes(host);
    }

    #endregion
}
