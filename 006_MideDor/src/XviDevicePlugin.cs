/*
 * Registers one camera model with the host, together with a discovery kit for recognising it and
 * one H.264 stream profile covering four stream types. A factory serves all four types through
 * PsiaMpeg4Stream2. The static constructor puts the model data into the static dictionary and
 * DeviceTypeRegistry. Initialize sets the log manager and then performs the registration, which
 * looks the model name up by GUID.
 */
using System;
using System.Collections.Generic;

using Basic.Reflection;
using Basic;
using Basic.Utils;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

public class XviDevicePlugin : Gardalor.IPlugin
{
    public System.Guid Id
    {
        get { return new Guid("312D421C-9649-427F-9884-90C421F020AB"); }
    }

    public string Name
    {
        get { return DevTypeBrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public const string XviDeviceTypeGuidText = "9275CCA3-7E75-484B-AED9-9575F84A6B6F";
    //XI500C
    public const string DevTypeBrandName = "XVI";

    public static Dictionary<System.Guid, string> ModelNamesByGuid = new Dictionary<System.Guid, string>();

    static XviDevicePlugin()
    {
        ModelNamesByGuid.Add(new System.Guid(XviDeviceTypeGuidText), "XI500C");

        foreach (var id in ModelNamesByGuid.Keys)
            DeviceTypeRegistry.RegisterModel(id, ModelNamesByGuid[id]);
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegMacroscopVeldedor(host);
    }

    void RegMacroscopVeldedor(Gardalor.IPluginHost host)
    {
        var devTypRegParams = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        // The kit method is handed over as a delegate and is not called here, so a kit is built
        // only when that delegate is invoked.
        devTypRegParams.GetDiscoveryKit = GetDiscoveryKit_devType1;
        devTypRegParams.DeviceTypeGuid = new System.Guid(XviDeviceTypeGuidText);
        devTypRegParams.DevTypeModelName = ModelNamesByGuid[devTypRegParams.DeviceTypeGuid];
        devTypRegParams.DevTypeBrandName = DevTypeBrandName;
        devTypRegParams.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.Can_SetUserNameAndPass | Gardalor.IpDevices.Registration.DevType_Capabilities.Can_SetNetParam);

        devTypRegParams.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        devTypRegParams.GetCameraService = (conParam, subParams) =>
        {
            var newCam = new CameraService(conParam, subParams);
            // The primary stream and its secondary counterpart both use PsiaMpeg4Stream2, which
            // picks its media path from the stream type. subParams[0] must exist, because it is
            // read without a length check.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                newCam.StreamClasses[ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream2);
                newCam.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(PsiaMpeg4Stream2);
            }

            // The extra and extra-archive classes are set only when exactly two sub-stream entries
            // are given and the second one is H.264. With a single entry, both stay untouched.
            if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                newCam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PsiaMpeg4Stream2);
                newCam.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(PsiaMpeg4Stream2);
            }

            return newCam;
        };

        host.RegisterDevType(devTypRegParams);

        //Регистрация потоковых профилей

        var mediastreamA = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mediastreamA.DeviceTypeGuid = new System.Guid(XviDeviceTypeGuidText);
        mediastreamA.StreamFormat = VideoStreamFormats.H264;
        mediastreamA.ConnectionType = NetworkConnectionTypes.RTSP_over_TCP;
        // These four flags match the four stream classes that the factory can assign.
        mediastreamA.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        // Both arrays are created with two elements and are not filled here.
        mediastreamA.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediastreamA.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediastreamA);
    }



    /// <summary>
    /// Возвращает описатели, из которых формируется запрос к устройству для определения его типа.
    /// </summary>
    /// <returns></returns>
    Gardalor.IpDevices.Discovery.DiscoveryKit GetDiscoveryKit_devType1()
    {
        // Builds two case-insensitive patterns, one from the brand constant and one from the model
        // string. It passes null as the third argument and the default verification flags as the
        // fourth.
        var kit = new OnvifDiscoveryKit(new System.Text.RegularExpressions.Regex(DevTypeBrandName, System.Text.RegularExpressions.RegexOptions.IgnoreCase),
            new System.Text.RegularExpressions.Regex("XI500C", System.Text.RegularExpressions.RegexOptions.IgnoreCase), null, default(Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags));
        return kit;
    }
}
