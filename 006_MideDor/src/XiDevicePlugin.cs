/*
 * Registers one camera model and three RTSP-over-TCP stream profiles, MJPEG, MPEG-4 and H.264,
 * each for the primary stream only. The static constructor records the model under its GUID before
 * Initialize reads it back. Initialize then sets the log manager, registers the device type with a
 * factory, and registers the profiles. The factory picks the primary stream class from the first
 * sub-stream's format, and each chosen class fixes its own request path.
 */
using System;
using System.Collections.Generic;

using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic;
using Basic.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Basic.Utils;

/// <summary>
/// Регистрация типа видеоустройства.
/// </summary>
public class XiDevicePlugin : Gardalor.IPlugin
{
    public System.Guid Id
    {
        get { return new Guid("28669BD9-A420-4A8A-8A51-C6D649C48DE7"); }
    }

    public string Name
    {
        get { return DevTypeBrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public const string IpcamDeviceTypeGuidText = "6358A4FD-9B1B-49D8-9BCE-E45FCE3E4D0F";
    public const string DevTypeBrandName = "Sigrand";

    /// <summary>
    /// Shared by all instances. The static constructor adds the single entry and also registers it
    /// with DeviceTypeRegistry, and Initialize looks the model name up by the same GUID.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>();

    static XiDevicePlugin()
    {
        ModelNamesByGuid.Add(new System.Guid(IpcamDeviceTypeGuidText), "IPcam-1,2/DM368/MT9M034/(D,E)");

        foreach (var id in ModelNamesByGuid.Keys)
            DeviceTypeRegistry.RegisterModel(id, ModelNamesByGuid[id]);
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        
        var devTypRegParams = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        devTypRegParams.DeviceTypeGuid = new System.Guid(IpcamDeviceTypeGuidText);
        devTypRegParams.DevTypeModelName = ModelNamesByGuid[devTypRegParams.DeviceTypeGuid];
        devTypRegParams.DevTypeBrandName = DevTypeBrandName;
        // Only the user name and password can be set. The network-parameter capability is not
        // declared for this type.
        devTypRegParams.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.Can_SetUserNameAndPass);

        devTypRegParams.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
            NetworkPortCatalog.DefaultPortDescriptor
        };


	devTypRegParams.GetCameraService=

delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
	{

		var newCam = new CameraService(conParam, subParams);

		// Only subParams[0] is examined, and it must exist. A format outside these three leaves
		// the primary stream class untouched, and this factory never sets an extra-stream class.
		if (subParams[0].StreamFormat == VideoStreamFormats.Mjpeg)
			newCam.StreamClasses[ ChannelStreamTypes.Primary] = typeof(PsiaMjpegStream);
		else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			newCam.StreamClasses[ ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream);
		else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			newCam.StreamClasses[ ChannelStreamTypes.Primary] = typeof(PsiaH264Stream);

		return newCam;
	}
;

        host.RegisterDevType(devTypRegParams);

        //Регистрация потоковых профилей
        var mediastream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mediastream.DeviceTypeGuid = new System.Guid(IpcamDeviceTypeGuidText);
        mediastream.StreamFormat = VideoStreamFormats.Mjpeg;
        mediastream.ConnectionType = NetworkConnectionTypes.RTSP_over_TCP;
        mediastream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        host.RegisterMediaStreamInfo(mediastream);

        var mediastream3 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mediastream3.DeviceTypeGuid = new System.Guid(IpcamDeviceTypeGuidText);
        mediastream3.StreamFormat = VideoStreamFormats.MPEG4;
        mediastream3.ConnectionType = NetworkConnectionTypes.RTSP_over_TCP;
        mediastream3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        host.RegisterMediaStreamInfo(mediastream3);

        var mediastream4 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mediastream4.DeviceTypeGuid = new System.Guid(IpcamDeviceTypeGuidText);
        mediastream4.StreamFormat = VideoStreamFormats.H264;
        mediastream4.ConnectionType = NetworkConnectionTypes.RTSP_over_TCP;
        mediastream4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        host.RegisterMediaStreamInfo(mediastream4);
    }
}
