/*
 * Registers one device model with the host. A static constructor adds its GUID and model name to
 * the shared dictionary and to DeviceTypeRegistry. Initialize routes the host's camera log manager
 * into LogFacade and registers the device type and one H.264 RTSP-over-TCP stream profile. The
 * registered factory builds a CameraService and maps H.264 primary and extra streams to
 * PortDiscoveryStream2, so those streams learn their RTSP port from the device when they open.
 */
using System;
using System.Collections.Generic;

using Gardalor.Config;
using Basic.Reflection;
using Gardalor.IpDevices.Registration;
using Basic;
using Basic.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class RaySharpDevicePlugin : Gardalor.IPlugin
{
    public System.Guid Id
    {
        get { return new Guid("02C25AA2-26D0-4FF1-BAD1-5EC3B8526DDA"); }
    }

    public string Name
    {
        get { return DevTypeBrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public const string DevTypeGuidString1 = "33F32704-83E0-4991-B5E8-9654F374642B";
    public const string DevTypeBrandName = "RaySharp";

    /// <summary>
    /// Keyed by device type GUID. The static constructor fills it before any instance member runs,
    /// so the lookup in the registration method finds the one GUID added there.
    /// </summary>
    public static Dictionary<System.Guid, string> ModelNamesByGuid = new Dictionary<System.Guid, string>();

    static RaySharpDevicePlugin()
    {
        ModelNamesByGuid.Add(new System.Guid(DevTypeGuidString1), "CH-(1121,2100)");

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
        devTypRegParams.DeviceTypeGuid = new System.Guid(DevTypeGuidString1);
        devTypRegParams.DevTypeModelName = ModelNamesByGuid[devTypRegParams.DeviceTypeGuid];
        devTypRegParams.DevTypeBrandName = DevTypeBrandName;
        devTypRegParams.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.Can_SetUserNameAndPass | Gardalor.IpDevices.Registration.DevType_Capabilities.Can_SetNetParam);

        devTypRegParams.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
            NetworkPortCatalog.DefaultPortDescriptor
        };

	devTypRegParams.GetCameraService=

delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
    {
        var newCam = new CameraService(conParam, subParams);

        // subParams[0] is read without a length check, so the host must pass at least one entry. A
        // format other than H.264 leaves the primary entry untouched.
        if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            newCam.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortDiscoveryStream2);
        
        // The extra stream is mapped only when exactly two sub-stream entries arrive and the
        // second one is H.264.
        if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            newCam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PortDiscoveryStream2);

        return newCam;
    };

        host.RegisterDevType(devTypRegParams);

        //Регистрация потоковых профилей

        var mediastreamA = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mediastreamA.DeviceTypeGuid = new System.Guid(DevTypeGuidString1);
        mediastreamA.StreamFormat = VideoStreamFormats.H264;
        mediastreamA.ConnectionType = NetworkConnectionTypes.RTSP_over_TCP;
        mediastreamA.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        // Both arrays are created with two elements and are not filled here.
        mediastreamA.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediastreamA.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediastreamA);
    }
}
