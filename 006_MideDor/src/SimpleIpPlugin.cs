/*
 * Registers five camera device types under one brand with the plug-in host. A static constructor
 * fills a shared GUID-to-model-name table and records each model in the device type registry.
 * Initialize then runs one registration routine per model. Each routine builds a device-type
 * record holding capabilities, a factory that makes a CameraService and picks a stream class for
 * each channel stream type from the substream formats, and for most types a discovery kit and a
 * parameter setter. It passes that record to RegisterDevType and then registers one media stream
 * record per supported video format.
 */
using System.Xml.Serialization;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Network;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text.RegularExpressions;
// The drivers the plug-in names, joined to the built classes of their work (README): the V06 type's RTSP
// streams are the SimpleIP clone's (006 GallaDorPlugin.cs) built ones, the same /0/login:password/main|sub path on the
// rtspport of /content/advc.asp; the camera object is the camera's address, login and password for the service;
// the SPCHD type's aux stream is its one stream driver.
using RtspFrameProvider4 = PrimaryRtspStreamSource;
using RtspFrameProviderVariant = SecondaryRtspStreamSource;
using CameraConnection4 = MideDor.CameraConnectionInfo;
using CameraConnection5 = MideDor.CameraConnectionInfo;
using SpcAuxStreamHandler = FrameStreamProvider2;
using CameraStreamSource2 = MideDor.CameraStreamSource2;
using SimpleIpCameraStream = MideDor.SimpleIpCameraStream;

public class SimpleIpPlugin : Gardalor.IPlugin
{
	public const string H_J_SPC6_STR = "51A0868E-3B1E-4174-B74C-89A75081A0E0";
	public const string SpcHdDevTypeGuid = "F2E5F615-3FDE-4976-B680-6F51D1D915A2";
	public const string SpcNewDevTypeGuid = "7F7CFCE0-88C8-4A47-AAD5-D62A98F177FB";
	public const string SpcV06DevTypeGuid = "21FC2B4E-3AB8-4EE5-B175-C43CEAEC3395";
	public const string SpcHd200aDevTypeGuid = "5EB94DB8-FE37-4A0D-B4AF-76D3A5D5CAAC";
	public const string SIMPLE_IP = "SimpleIP";
	
	/// <summary>
	/// Filled once by the static constructor with five entries. Each Register_ routine looks up its
	/// model name here by GUID, so a missing key makes that routine throw KeyNotFoundException
	/// during Initialize.
	/// </summary>
	public static Dictionary<Guid, string> DeviceModelNames;

	/// <summary>
	/// These five RTSP-over-TCP port descriptors are used only by the SPCHD-200A registration. Each
	/// passes the same number for both port arguments, plus resource keys for its name and comment.
	/// The numbers 8553 to 8557 are distinct, one per codec and stream role.
	/// </summary>
	private readonly ExternalNetworkPortDescriptor RtspPortH264_Main = new ExternalNetworkPortDescriptor(
		8557, 8557, 
		"SimpleIPH264MainRtspPortName", "SimpleIPH264MainRtspPortComment", 
		NetworkPortType.Rtsp, ProtocolType.Tcp);
	private readonly ExternalNetworkPortDescriptor RtspPortH264_Alternative = new ExternalNetworkPortDescriptor(
		8556, 8556,
		"SimpleIPH264AlternativeRtspPortName", "SimpleIPH264AlternativeRtspPortComment",
		NetworkPortType.Rtsp, ProtocolType.Tcp);
	private readonly ExternalNetworkPortDescriptor RtspPortMpeg4_Main = new ExternalNetworkPortDescriptor(
		8553, 8553, 
		"SimpleIPMPEG4MainRtspPortName", "SimpleIPMPEG4MainRtspPortComment",
		NetworkPortType.Rtsp, ProtocolType.Tcp);
	private readonly ExternalNetworkPortDescriptor RtspPortMpeg4_Alternative = new ExternalNetworkPortDescriptor(
		8554, 8554, 
		"SimpleIPMPEG4AlternativeRtspPortName", "SimpleIPMPEG4AlternativeRtspPortComment",
		NetworkPortType.Rtsp, ProtocolType.Tcp);
	private readonly ExternalNetworkPortDescriptor RtspPortMjpeg = new ExternalNetworkPortDescriptor(
		8555, 8555,
		"SimpleIPMJPEGRtspPortName", "SimpleIPMJPEGRtspPortComment",
		NetworkPortType.Rtsp, ProtocolType.Tcp);


	/// <summary>
	/// Runs once, before the type is first used, so DeviceModelNames is complete before Initialize
	/// reads from it. Dictionary.Add throws ArgumentException on a repeated key, so the five GUID
	/// constants must stay distinct.
	/// </summary>
	static SimpleIpPlugin()
	{
		DeviceModelNames = new Dictionary<Guid, string>();
		DeviceModelNames.Add(new Guid(H_J_SPC6_STR), "SPC-(6xx,7xx)");
		DeviceModelNames.Add(new Guid(SpcHdDevTypeGuid), "SPCHD-2xx(S,IR,D)");
		DeviceModelNames.Add(new Guid(SpcNewDevTypeGuid), "SPC-(6xx,7xx) [new]");
		DeviceModelNames.Add(new Guid(SpcV06DevTypeGuid), "SPC-(6xx,7xx) V06.00.18.02");
		DeviceModelNames.Add(new Guid(SpcHd200aDevTypeGuid), "SPCHD-200A");

		// Iterating the table itself keeps the registry's GUIDs and names identical to the ones
		// the Register_ routines read.
		foreach (Guid guid in DeviceModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(guid, DeviceModelNames[guid]);
		}
	}

/// <summary>
/// A new Guid is built on every get from the same literal, so callers compare Id by value.
/// </summary>
public Guid Id { get { return new Guid("F8D0099B-DFF1-45AD-BF68-6BAB793E3AD4"); } }
public string Name { get { return SIMPLE_IP; } }
public string VendorName { get { return "Macroscop"; } }

/// <summary>
/// The log manager is assigned first, so anything logged during registration, or later by the
/// created streams, goes through the host's camera log manager. Each routine calls RegisterDevType
/// before its RegisterMediaStreamInfo calls for the same GUID.
/// </summary>
public void Initialize(Gardalor.IPluginHost host)
{
	LogFacade.LogManager = host.GetCamerasLogManager();

	Register_H_J_SPC6(host);
	Register_H_J_SPC2_HD(host);
	Register_H_J_SPC6_New(host);
	Register_H_J_SPC6_V06(host);
	Register_H_J_SPC200HD(host);
}

private void Register_H_J_SPC6_New(Gardalor.IPluginHost host)
{
    DevType_RegInfo regInfoDevType = new DevType_RegInfo();
    // The kit receives the brand string as a case-insensitive regex. As a pattern, "SimpleIP"
    // matches "simpleip" or "SIMPLEIP" but not "Simple IP". A fresh kit is made each time the
    // delegate is invoked.
    regInfoDevType.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(SIMPLE_IP, RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
    regInfoDevType.DeviceTypeGuid = new Guid(SpcNewDevTypeGuid);
    regInfoDevType.DevTypeBrandName = SIMPLE_IP;
    regInfoDevType.DevTypeModelName = DeviceModelNames[regInfoDevType.DeviceTypeGuid];
    regInfoDevType.Capabilities = DevType_Capabilities.Archive | DevType_Capabilities.DeviceParamsSupport;

    // The factory is called per camera. subParams[0] must exist, or indexing throws
    // IndexOutOfRangeException. Primary and Mjpeg always get the same class, chosen by that first
    // format. For any format other than H264 or MPEG4, neither slot is set.
    regInfoDevType.GetCameraService =
        (conParam, subParams) =>
        {
            var proxy = new CameraService(conParam, subParams);
            
            // The device client carries the connection's address, login, password and id, so the
            // chosen stream classes can reach the camera through the service.
            proxy.DeviceClient = new CameraConnection5(conParam.Address, conParam.Login, conParam.Password, conParam.Id);

            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamSource2);
                proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(CameraStreamSource2);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(SimpleIpCameraStream);
                proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(SimpleIpCameraStream);
            }

            return proxy;
        };

    // Forwards to the static SetCameraSettings of the class the factory uses for the same format.
    // Any other format changes nothing, yet true is still returned, so callers cannot tell that
    // case from success.
    regInfoDevType.SetDeviceParameters = (conParam, subParams) =>
    {
        if (subParams.StreamFormat == VideoStreamFormats.H264)
            CameraStreamSource2.SetCameraSettings(conParam, subParams);
        else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            SimpleIpCameraStream.SetCameraSettings(conParam, subParams);

        return true;
    };

    host.RegisterDevType(regInfoDevType);

    // One media stream record is registered per format. Both records have no connection type and
    // offer only Primary and Mjpeg, which are the two slots the factory fills.
    MediaStream_RegInfo regInfoH264 = new MediaStream_RegInfo();
    regInfoH264.DeviceTypeGuid = new Guid(SpcNewDevTypeGuid);
    regInfoH264.StreamFormat = VideoStreamFormats.H264;
    regInfoH264.ConnectionType = NetworkConnectionTypes.None;
    regInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg;

    regInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    regInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(regInfoH264);

    MediaStream_RegInfo regInfoMpeg4 = new MediaStream_RegInfo();
    regInfoMpeg4.DeviceTypeGuid = new Guid(SpcNewDevTypeGuid);
    regInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
    regInfoMpeg4.ConnectionType = NetworkConnectionTypes.None;
    regInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg;

    regInfoMpeg4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    regInfoMpeg4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(regInfoMpeg4);
}

/// <summary>
/// This mirrors Register_H_J_SPC6_New but takes different stream classes, uses an RTSP connection
/// type, and accepts a second substream.
/// </summary>
private void Register_H_J_SPC6_V06(Gardalor.IPluginHost host)
{
    DevType_RegInfo regInfoDevType = new DevType_RegInfo();
    regInfoDevType.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(SIMPLE_IP, RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
    regInfoDevType.DeviceTypeGuid = new Guid(SpcV06DevTypeGuid);
    regInfoDevType.DevTypeBrandName = SIMPLE_IP;
    regInfoDevType.DevTypeModelName =  DeviceModelNames[regInfoDevType.DeviceTypeGuid];
    regInfoDevType.Capabilities = DevType_Capabilities.Archive | DevType_Capabilities.None | DevType_Capabilities.DeviceParamsSupport;

    regInfoDevType.GetCameraService =
        (conParam, subParams) =>
        {
            var proxy = new CameraService(conParam, subParams);

            // The device client is built from the same four connection fields as in the other
            // SPC-6xx types.
            proxy.DeviceClient = new CameraConnection4(conParam.Address, conParam.Login, conParam.Password, conParam.Id);

            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspFrameProviderVariant);
                proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(RtspFrameProviderVariant);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider4);
                proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(RtspFrameProvider4);
            }

            // A second substream fills SecondaryStream and MjpegSecondary according to its own
            // format, and any elements past index 1 are ignored. For example, subParams of H264
            // then MPEG4 gives RtspFrameProviderVariant for the primary pair and
            // RtspFrameProvider4 for the secondary pair.
            if (subParams.Length > 1)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    proxy.StreamClasses[ChannelStreamTypes.SecondaryStream] = typeof(RtspFrameProviderVariant);
                    proxy.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(RtspFrameProviderVariant);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    proxy.StreamClasses[ChannelStreamTypes.SecondaryStream] = typeof(RtspFrameProvider4);
                    proxy.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(RtspFrameProvider4);
                }
            }

            return proxy;
        };

    // Parameter setting goes through the same two static setters as the new SPC-6xx type, not
    // through the stream classes this factory assigns.
    regInfoDevType.SetDeviceParameters = (conParam, subParams) =>
    {
        if (subParams.StreamFormat == VideoStreamFormats.H264)
            CameraStreamSource2.SetCameraSettings(conParam, subParams);
        else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            SimpleIpCameraStream.SetCameraSettings(conParam, subParams);

        return true;
    };

    host.RegisterDevType(regInfoDevType);

    MediaStream_RegInfo regInfoH264 = new MediaStream_RegInfo();
    regInfoH264.DeviceTypeGuid = new Guid(SpcV06DevTypeGuid);
    regInfoH264.StreamFormat = VideoStreamFormats.H264;
    // Both formats declare all four stream types, because the factory can fill the secondary pair
    // whenever a second substream is present.
    regInfoH264.ConnectionType = NetworkConnectionTypes.RTSP;
    regInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg |
                                                    ChannelStreamTypes.SecondaryStream |
                                                    ChannelStreamTypes.MjpegSecondary;

    regInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    regInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(regInfoH264);

    MediaStream_RegInfo regInfoMpeg4 = new MediaStream_RegInfo();
    regInfoMpeg4.DeviceTypeGuid = new Guid(SpcV06DevTypeGuid);
    regInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
    regInfoMpeg4.ConnectionType = NetworkConnectionTypes.RTSP;
    regInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg |
                                                    ChannelStreamTypes.SecondaryStream |
                                                    ChannelStreamTypes.MjpegSecondary;

    regInfoMpeg4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    regInfoMpeg4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(regInfoMpeg4);
}

/// <summary>
/// This type has no discovery kit, no DeviceClient and no SetDeviceParameters. It is the only one
/// that declares ExternalNetworkPorts, handing the host the five port descriptors.
/// </summary>
private void Register_H_J_SPC200HD(Gardalor.IPluginHost host)
{
    DevType_RegInfo regInfoDevType = new DevType_RegInfo();
    regInfoDevType.DeviceTypeGuid = new Guid(SpcHd200aDevTypeGuid);
    regInfoDevType.DevTypeBrandName = SIMPLE_IP;
    regInfoDevType.DevTypeModelName = DeviceModelNames[regInfoDevType.DeviceTypeGuid];
    regInfoDevType.Capabilities = DevType_Capabilities.Archive | DevType_Capabilities.None | DevType_Capabilities.ExternalNetworkPorts;
    regInfoDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
    {
        RtspPortH264_Main, RtspPortH264_Alternative, RtspPortMpeg4_Main, RtspPortMpeg4_Alternative, RtspPortMjpeg
    };

    regInfoDevType.GetCameraService =
        (conParam, subParams) =>
        {
            var proxy = new CameraService(conParam, subParams);

            // PortAwareStreamProvider serves both primary slots whatever the substream format is,
            // so this factory never reads subParams[0].
            proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortAwareStreamProvider);
            proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(PortAwareStreamProvider);

            // The secondary pair is set only when exactly two substreams are given. One substream,
            // or three or more, leaves it unset even though the media records below advertise it.
            if (subParams.Length == 2)
            {
                proxy.StreamClasses[ChannelStreamTypes.SecondaryStream] = typeof(PortAwareStreamProvider);
                proxy.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(PortAwareStreamProvider);
            }

            return proxy;
        };

    host.RegisterDevType(regInfoDevType);

    MediaStream_RegInfo regInfoH264 = new MediaStream_RegInfo();
    regInfoH264.DeviceTypeGuid = new Guid(SpcHd200aDevTypeGuid);
    regInfoH264.StreamFormat = VideoStreamFormats.H264;
    regInfoH264.ConnectionType = NetworkConnectionTypes.RTSP;
    regInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg |
                                                    ChannelStreamTypes.SecondaryStream |
                                                    ChannelStreamTypes.MjpegSecondary;

    host.RegisterMediaStreamInfo(regInfoH264);

    MediaStream_RegInfo regInfoMpeg4 = new MediaStream_RegInfo();
    regInfoMpeg4.DeviceTypeGuid = new Guid(SpcHd200aDevTypeGuid);
    regInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
    regInfoMpeg4.ConnectionType = NetworkConnectionTypes.RTSP;
    regInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg |
                                                    ChannelStreamTypes.SecondaryStream |
                                                    ChannelStreamTypes.MjpegSecondary;

    host.RegisterMediaStreamInfo(regInfoMpeg4);

    // Unlike the V06 type, this one also registers Jpeg, and none of its three records sets the
    // parameter arrays.
    MediaStream_RegInfo regInfoJpeg = new MediaStream_RegInfo();
    regInfoJpeg.DeviceTypeGuid = new Guid(SpcHd200aDevTypeGuid);
    regInfoJpeg.StreamFormat = VideoStreamFormats.Jpeg;
    regInfoJpeg.ConnectionType = NetworkConnectionTypes.RTSP;
    regInfoJpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg |
                                                    ChannelStreamTypes.SecondaryStream |
                                                    ChannelStreamTypes.MjpegSecondary;

    host.RegisterMediaStreamInfo(regInfoJpeg);
}

/// <summary>
/// This type has the Archive capability only and offers a single Primary stream per format, with no
/// connection type and no secondary streams.
/// </summary>
private void Register_H_J_SPC6(Gardalor.IPluginHost host)
{
	DevType_RegInfo regInfoDevType = new DevType_RegInfo();
	regInfoDevType.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(SIMPLE_IP, RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
	regInfoDevType.DeviceTypeGuid = new Guid(H_J_SPC6_STR);
	regInfoDevType.DevTypeBrandName = SIMPLE_IP;
    regInfoDevType.DevTypeModelName = DeviceModelNames[regInfoDevType.DeviceTypeGuid];
	regInfoDevType.Capabilities = DevType_Capabilities.Archive;

	regInfoDevType.GetCameraService =
		(conParam, subParams) =>
			{
				var proxy = new CameraService(conParam, subParams);

				// The Primary class depends on the first substream's format: H264 gives
				// MjpegStream3, MPEG4 gives H264Stream2, and any other format leaves Primary
				// unset. An empty subParams throws IndexOutOfRangeException here.
				if (subParams[0].StreamFormat == VideoStreamFormats.H264)
				{
					proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStream3);
				}
				else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
				{
					proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264Stream2);
				}

				return proxy;
			};

	// For each format, this uses the same class as the factory above, so settings go to the class
	// that also streams that format.
	regInfoDevType.SetDeviceParameters = (conParam, subParams) =>
		{
			if (subParams.StreamFormat == VideoStreamFormats.H264)
				MjpegStream3.SetCameraSettings(conParam, subParams);
			else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
				H264Stream2.SetCameraSettings(conParam, subParams);

			return true;
		};

	host.RegisterDevType(regInfoDevType);

	MediaStream_RegInfo regInfoH264 = new MediaStream_RegInfo();
	regInfoH264.DeviceTypeGuid = new Guid(H_J_SPC6_STR);
	regInfoH264.StreamFormat = VideoStreamFormats.H264;
	regInfoH264.ConnectionType = NetworkConnectionTypes.None;
    regInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

	regInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
	regInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

	host.RegisterMediaStreamInfo(regInfoH264);

	MediaStream_RegInfo regInfoMpeg4 = new MediaStream_RegInfo();
	regInfoMpeg4.DeviceTypeGuid = new Guid(H_J_SPC6_STR);
	regInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
	regInfoMpeg4.ConnectionType = NetworkConnectionTypes.None;
    regInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

	regInfoMpeg4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
	regInfoMpeg4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

	host.RegisterMediaStreamInfo(regInfoMpeg4);
}

/// <summary>
/// This type is discovered with a looser name pattern, has no parameter setter, and connects over
/// HTTP in all three of its media stream records.
/// </summary>
private void Register_H_J_SPC2_HD(Gardalor.IPluginHost host)
{
	DevType_RegInfo regInfoDevType = new DevType_RegInfo();
	// The pattern allows optional whitespace and one optional hyphen between the two words,
	// case-insensitively, so "SimpleIP", "Simple IP", "simple-ip" and "Simple - IP" all match.
	regInfoDevType.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(@"Simple\s*-?\s*IP", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
	regInfoDevType.DeviceTypeGuid = new Guid(SpcHdDevTypeGuid);
	regInfoDevType.DevTypeBrandName = SIMPLE_IP;
	regInfoDevType.DevTypeModelName = DeviceModelNames[regInfoDevType.DeviceTypeGuid];
	regInfoDevType.Capabilities = DevType_Capabilities.Archive | DevType_Capabilities.None;
	regInfoDevType.GetCameraService =
		(conParam, subParams) =>
			{
				var proxy = new CameraService(conParam, subParams);
				
				// Video is mapped on every call, before and independently of the format checks
				// below.
				proxy.StreamClasses[ChannelStreamTypes.Video] = typeof(SpcAuxStreamHandler);
				
				// With an H264 first substream, Primary and Mjpeg stay empty. This agrees with the
				// H264 record below, which lists only the secondary types. MPEG4, Jpeg or any
				// other format fills both slots.
				if (subParams[0].StreamFormat != VideoStreamFormats.H264)
				{
					proxy.StreamClasses[ChannelStreamTypes.Primary] = typeof(FrameStreamProvider2);
					proxy.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(FrameStreamProvider2);
				}

				// As with the SPCHD-200A type, the secondary pair is filled only for exactly two
				// substreams, and its class does not depend on format.
				if (subParams.Length == 2)
				{
					proxy.StreamClasses[ChannelStreamTypes.SecondaryStream] = typeof(FrameStreamProvider2);
					proxy.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(FrameStreamProvider2);
				}
				
				return proxy;
			};

	host.RegisterDevType(regInfoDevType);
	MediaStream_RegInfo regInfoH264 = new MediaStream_RegInfo();
	regInfoH264.DeviceTypeGuid = new Guid(SpcHdDevTypeGuid);
	regInfoH264.StreamFormat = VideoStreamFormats.H264;
	// H264 is offered only on the secondary stream types.
	regInfoH264.ConnectionType = NetworkConnectionTypes.HTTP;
	regInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SecondaryStream | ChannelStreamTypes.MjpegSecondary;

	host.RegisterMediaStreamInfo(regInfoH264);

	MediaStream_RegInfo regInfoMpeg4 = new MediaStream_RegInfo();
	regInfoMpeg4.DeviceTypeGuid = new Guid(SpcHdDevTypeGuid);
	regInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
	regInfoMpeg4.ConnectionType = NetworkConnectionTypes.HTTP;
	// Only the MPEG4 record includes Video, the stream type the factory maps on every call.
	regInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.SecondaryStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Video;

	host.RegisterMediaStreamInfo(regInfoMpeg4);

	MediaStream_RegInfo regInfoJpeg = new MediaStream_RegInfo();
	regInfoJpeg.DeviceTypeGuid = new Guid(SpcHdDevTypeGuid);
	regInfoJpeg.StreamFormat = VideoStreamFormats.Jpeg;
	regInfoJpeg.ConnectionType = NetworkConnectionTypes.HTTP;
	// Jpeg offers the same four stream types as MPEG4, but not Video.
	regInfoJpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.SecondaryStream | ChannelStreamTypes.MjpegSecondary;

	host.RegisterMediaStreamInfo(regInfoJpeg);
}

}
