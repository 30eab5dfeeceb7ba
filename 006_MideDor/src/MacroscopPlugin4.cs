/*
 * Registers a camera model with the host as a plugin. The static constructor puts the model name
 * under a fixed device-type GUID. Initialize takes the host's camera log manager and then
 * registers the device type. That registration includes ONVIF discovery filters, a factory that
 * picks a stream-provider class for each channel stream from the configured video format, and a
 * parameter setter that routes by format. Finally, one media-stream description is registered for
 * MPEG-4 and one for MJPEG, both over TCP.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;

using System.Data.SqlTypes;
using System.Text.RegularExpressions;


using Basic.Device.Discovery.Verificators.RegularExpression;
// The K&D camera's sound (its microphone) comes on the B-series session its MPEG-4 driver reads.
using AuxiliaryStream = PortProbingStreamProvider;

public class KdPlugin : IPlugin
{

    public const string DeviceTypeGuidText = "808B6819-3961-4D14-B105-4461670F1E8B";
    public const string NAME = "K&D";

    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Every entry of ModelNames is registered with DeviceTypeRegistry when the class is first
    /// used; currently there is one entry. ReRegisterDevice later reads the model name back from
    /// this dictionary.
    /// </summary>
    static KdPlugin()
    {
        ModelNames.Add(new Guid(DeviceTypeGuidText), "KD-HA11XC72");
        foreach (var item in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
        }
    }

    public Guid Id
    {
        get { return new Guid("0A9CFE8F-E605-4F95-BAD3-B91CB5987152"); }
    }

    public string Name
    {
        get { return NAME; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        ReRegisterDevice(host);
    }

    private void ReRegisterDevice(IPluginHost host)
    {
        DevType_RegInfo DT_RI = new DevType_RegInfo();
        // Discovery matches ONVIF devices with two case-insensitive patterns: "KD", and "B9"
        // followed by two digits.
        DT_RI.GetDiscoveryKit = () =>
        {
            return new OnvifDiscoveryKit(new Regex("KD", RegexOptions.IgnoreCase), new Regex("B9\\d\\d", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None);
        };
        DT_RI.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        DT_RI.DevTypeModelName = ModelNames[DT_RI.DeviceTypeGuid];
        DT_RI.DevTypeBrandName = NAME;
        DT_RI.Capabilities = DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters;
        DT_RI.GetCameraService = (conParam, subParams) =>
        {
            CameraService res = new CameraService(conParam, subParams);
            // Sound always uses the provider named by the alias at the top of the file, whatever
            // the video format is.
            res.StreamClasses[ChannelStreamTypes.Sound] = typeof(AuxiliaryStream);
            // The first sub-parameter set chooses the primary stream providers. A format other
            // than MPEG-4 or MJPEG leaves those stream classes unset.
            if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                res.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortProbingStreamProvider);
                res.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PortProbingStreamProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                res.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegPortProbingProvider);
                res.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegPortProbingProvider);
            }

            // The extra streams are set up only when exactly two sub-parameter sets are given.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    res.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PortProbingStreamProvider);
                    res.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(PortProbingStreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    res.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegPortProbingProvider);
                    res.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegPortProbingProvider);
                }
            }

            return res;
        };
        // Routes settings to the provider matching the format and returns true for any format,
        // even one that is not handled.
        DT_RI.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                PortProbingStreamProvider.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegPortProbingProvider.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(DT_RI);

        MediaStream_RegInfo msDT_RI1 = new MediaStream_RegInfo();
        msDT_RI1.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        msDT_RI1.StreamFormat = VideoStreamFormats.MPEG4;
        msDT_RI1.ConnectionType = NetworkConnectionTypes.Tcp;

        // Both registrations list the same five stream types and differ only in format.
        msDT_RI1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Sound
            | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream;

        // Both parameter arrays have two slots and are not filled in here.
        msDT_RI1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msDT_RI1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(msDT_RI1);

        MediaStream_RegInfo msDT_RI2 = new MediaStream_RegInfo();
        msDT_RI2.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        msDT_RI2.StreamFormat = VideoStreamFormats.MJPEG;
        msDT_RI2.ConnectionType = NetworkConnectionTypes.Tcp;

        msDT_RI2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Sound
            | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream;

        msDT_RI2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msDT_RI2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(msDT_RI2);
    }
}
