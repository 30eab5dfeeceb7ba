/*
 * Registers one Heivision camera model with the host. The static constructor fills ModelNames and
 * registers each entry with DeviceTypeRegistry. Initialize then hooks up the host's camera log
 * manager and registers the device type along with its MPEG-4 RTSP stream description. The GUID in
 * DeviceTypeGuidText ties the ModelNames entry, the device type record and the media stream record
 * together.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;

public class HeivisionPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "4062655A-DB43-4F1D-AAEC-6695966511A5";
    public const string BrandName = "Heivision";

    /// <summary>
    /// Keyed by device type GUID. RegisterDeviceType looks its model name up here, so the key added
    /// in the static constructor must match DeviceTypeGuidText.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    static HeivisionPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "BL-xxxx");

        foreach (Guid c in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(c, ModelNames[c]);
        }
    }

    public Guid Id { get { return new Guid("A1056B03-26B3-4D08-B8D4-39E34BE3C3C1"); } }
    public string Name { get { return BrandName; } }

    public string ProductName { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDeviceType(host);
    }

    void RegisterDeviceType(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo();
        // ONVIF discovery accepts devices whose text matches this pattern, ignoring case:
        // "Heivision", "Hei-vision" and "HEI - VISION" all match, with optional whitespace and at
        // most one hyphen between the halves.
        c.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(@"Hei\s*-?\s*vision", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));

        c.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.Discreteness;
        c.GetCameraService =
            (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                CameraService f = new CameraService(conParam, subParams);

				// Reads subParams[0], so the host must pass at least one substream. Only when that
				// first substream is MPEG4 is the extra stream served by CameraStreamProvider6;
				// otherwise the CameraService keeps its own stream classes.
				if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
                    f.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider6);

				return f;
			};

        b.RegisterDevType(c);

        var msInfo = new MediaStream_RegInfo();

        msInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        msInfo.StreamFormat = VideoStreamFormats.MPEG4;
        msInfo.ConnectionType = NetworkConnectionTypes.RTSP;
        // Declares MPEG-4 over RTSP for the extra stream only, under the same device type GUID as
        // the record registered above.
        msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;
        msInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        b.RegisterMediaStreamInfo(msInfo);
    }
}
