/*
 * Registers a DVR device type with the plugin host and supplies stream providers that turn RTSP
 * sessions into published H.264 video frames and audio frames. The static constructor records a
 * model version for each device-type GUID, and Initialize sets the log manager before registering
 * the device type and an MJPEG-over-HTTP media stream. H264StreamBase owns the H.264 parser and
 * publishes each frame it completes. RtpStreamBase opens the RTSP session, and its playback loop
 * splits video packets into NAL units for that parser and builds a codec-specific frame for each
 * audio packet. The port-probe classes read the device's network settings page over HTTP to set
 * the host, stream path and RTSP port, then call the base OpenStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Logging;
using Gardalor.Frames.Sound;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Threading;
using System.ServiceModel.Discovery;
using System.ServiceModel;
using System.ServiceModel.Description;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using Basic.Deprecated;
using Gardalor.Frames.Video.MJPEG;
using System.Web;
using Basic.Utils.Network;

/// <summary>
/// Plugin entry point: the host calls Initialize, which registers a device type whose factory
/// builds a CameraService with a DvrDeviceClient.
/// </summary>
public class DvrPlugin : IPlugin {
	#region Static

	public const string DeviceTypeGuidText = "EB71CFDA-0A36-4916-B0F8-4D90144F53EC";
	/// <summary>
	/// Maps each device-type GUID to its model version string. The static constructor fills it, and
	/// RegisterDriversREBORN reads it again with the same DeviceTypeGuidText key, so the two must
	/// stay in step.
	/// </summary>
	public static Dictionary<Guid, string> ModelVersions = new Dictionary<Guid, string>();
	public const string DriverCompromaxBrandName = "DVR";

	/// <summary>
	/// Runs before any instance exists, so the model is already in DeviceTypeRegistry when the host
	/// calls Initialize on an instance.
	/// </summary>
	static DvrPlugin() {
		ModelVersions.Add(new Guid(DeviceTypeGuidText), "1.0");

		foreach (Guid driver in ModelVersions.Keys)
		{
			DeviceTypeRegistry.RegisterModel(driver, ModelVersions[driver]);
		}
	}

	#endregion

	#region Properties

	public Guid Id {
		get { return new Guid("96922814-745E-4ABD-BAF0-0120510E1FE4"); }
	}

	public string Name {
		get { return DriverCompromaxBrandName; }
	}

	#endregion

	#region Methods

	#region Public

	public string VendorName => "Macroscop";

	/// <summary>
	/// initialization of programm
	/// </summary>
	public void Initialize(IPluginHost host) {
		// Assigned before registration so that everything created afterwards logs through the
		// host's camera log manager.
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDriversREBORN(host);
	}
	
	#endregion

	#region Private

	private void RegisterDriversREBORN(IPluginHost _plugin) {
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		devType_RegInfo.DevTypeModelName = ModelVersions[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = DriverCompromaxBrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)8194;
		// Factory called with each camera's parameters. It reads subParams[0], so at least one
		// sub-stream must be supplied. Only when that first sub-stream is MJPEG is the
		// extra-stream provider type replaced with DvrMjpegStreamProvider.
		devType_RegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraService camera = new CameraService(conParam, subParams);
			camera.DeviceClient = new DvrDeviceClient(conParam.Address, conParam.Login, conParam.Password, conParam.IsIpv6Enabled);
			
			if (subParams[0].StreamFormat == VideoStreamFormats.Mjpeg)
			{
				camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(DvrMjpegStreamProvider);
			}

			return camera;
		};
		// Settings are applied only to MJPEG sub-streams; every other format is accepted
		// unchanged, and true is returned in every case.
		devType_RegInfo.SetDeviceParameters = delegate (ConnectionParameters conParams, SubStreamParameters subParams) {
			if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
			{
				DvrMjpegStreamProvider.SetCameraSettings(conParams, subParams);
			}

			return true;
		};
		_plugin.RegisterDevType(devType_RegInfo);

		// A second registration under the same device-type GUID, declaring MJPEG over HTTP for the
		// extra stream only.
		MediaStream_RegInfo regMediaRTSPInfo = new MediaStream_RegInfo();
		regMediaRTSPInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		regMediaRTSPInfo.StreamFormat = VideoStreamFormats.Mjpeg;
		regMediaRTSPInfo.ConnectionType = NetworkConnectionTypes.Http;
		regMediaRTSPInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;
		regMediaRTSPInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		regMediaRTSPInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		_plugin.RegisterMediaStreamInfo(regMediaRTSPInfo);
	}

	public DvrPlugin() { }

	#endregion

	#endregion
}
/// <summary>
/// Base for RTSP-backed providers. The flags below are read only when OpenStream builds the
/// session, so subclasses set them in their constructors.
/// </summary>
public abstract class RtpStreamBase : H264StreamBase {

	#region Members

	protected bool UseTcpTransport;
	protected RtspClientBase2 RtspClient;
	protected bool UseDefaultPort = true;
	protected bool EnableKeepAlive = true;
	protected bool EnableRetry = true;
	/// <summary>
	/// One decoder per provider, reused for every G.711 µ-law packet.
	/// </summary>
	protected G711Decoder G711Decoder = new G711Decoder(RawG711UFrame.Granularity());

	#endregion

	#region Methods

	#region Constructors

	public RtpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
	#endregion

	#region Public

	protected override bool OpenStream(CancellationToken cancellationToken) {
		RtspStreamType type = RtspStreamType.None;

		// Audio is requested in the RTSP session only when sound is enabled on the connection.
		if (conParams.IsSoundOn) { type = RtspStreamType.VideoAndAudio; }
		else { type = RtspStreamType.VideoOnly; }

		// The base call gives the stream fresh ids and timestamps and resets the parser before the
		// session is built. Its return value is not used.
		base.OpenStream(cancellationToken);

		// Any exception while building or starting the session is logged and reported as false
		// rather than propagated.
		try {
			RtspClient = new RtspSessionPrimary(conParams.Login, conParams.Password, type, host, port, Path2, conParams.IsNarrow, EnableKeepAlive, UseTcpTransport, UseDefaultPort, EnableRetry, conParams.IsIpv6Enabled);
			return RtspClient.StartSession();
		}

		catch (Exception exp) {
			Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", exp.ToString()));
			return false;
		}
	}

	protected override void ClearSources() {
		try {
			if (RtspClient != null) {
				RtspClient.StopSession();
				// Clearing the reference lets the next OpenStream build a new session and makes a
				// repeated ClearSources call do nothing.
				RtspClient = null;
			}
		}

		catch (Exception) {
			throw;
		}
	}

	protected override void PlaybackLoop(CancellationToken cancellationToken) {
		// Needs the session built by OpenStream. The three callbacks and the cancellation token
		// are handed to the RTSP client.
		RtspClient.StartStreaming(OnVideoData, OnSoundData, OnMetadata, cancellationToken);
	}

	#endregion

	#region Protected

	protected virtual void OnVideoData(byte[] packet, bool isKeyFrame) {
		if (packet == null || packet.Length == 0) { return; }

		// The packet is split at H.264 start codes so that each NAL unit goes to the parser on its
		// own.
		List<byte[]> frameStartList = RtpFrameAssembler.SplitAfterDelimiter(packet, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

		if (frameStartList.Count > 0)
		{
			// Only the last NAL unit carries the packet's key-frame flag; all earlier ones are
			// passed as non-key. For example, a packet split into three pieces gives two calls
			// with false and a final call with isKeyFrame. startTicks is passed by reference so
			// the parser can carry timing state from call to call.
			for (int n = 0; n < frameStartList.Count - 1; n++)
			{
				VideoDepacketizer.ProcessNalUnit(frameStartList[n], 0, frameStartList[n].Length, false, StreamId, ref startTicks);
			}

			VideoDepacketizer.ProcessNalUnit(frameStartList[frameStartList.Count - 1], 0, frameStartList[frameStartList.Count - 1].Length, isKeyFrame, StreamId, ref startTicks);
		}
	}

	protected virtual void OnSoundData(byte[] encodedData, bool isneedReport) {
		if (encodedData == null || encodedData.Length == 0) { return; }

		// AudioConfigBytes holds a 4-byte length, then that many bytes of UTF-8 format name, then
		// ASCII parameters filling the rest. For example, a length of 4 puts the name in bytes 4
		// to 7 and the parameters from byte 8. The buffer is parsed again for every packet.
		Int32 sec_len = System.BitConverter.ToInt32(RtspClient.Connection.AudioConfigBytes, 0);
		string format = System.Text.Encoding.UTF8.GetString(RtspClient.Connection.AudioConfigBytes, 4, sec_len).Trim();
		RawSoundFrame sound = null;

		if (string.Compare(format, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
		{
			string str_parms = System.Text.Encoding.ASCII.GetString(RtspClient.Connection.AudioConfigBytes, 4 + sec_len, RtspClient.Connection.AudioConfigBytes.Length - 4 - sec_len);

			// config is parsed as hex and the three length fields as decimal, from name=value
			// pairs separated by semicolons. A missing or malformed field makes int.Parse throw. A
			// bitrate that fails to parse leaves 0.
			int config = int.Parse(StringHelper.GetFieldValue(str_parms, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int SizeLength = int.Parse(StringHelper.GetFieldValue(str_parms, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int IndexLength = int.Parse(StringHelper.GetFieldValue(str_parms, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int IndexDeltaLength = int.Parse(StringHelper.GetFieldValue(str_parms, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			int.TryParse(StringHelper.GetFieldValue(str_parms, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			sound = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(encodedData), config, IndexDeltaLength, IndexLength, SizeLength, bitrate);
		}

		else if (string.Compare(format, EncodingFormats.G711U.ToString(), true) == 0)
		{
			byte[] data = G711Decoder.Decode(encodedData);
			// A null result from the decoder drops the packet.
			if (data == null) { return; }
			sound = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
		}

		else if (string.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
		{
			string sec = System.Text.Encoding.ASCII.GetString(RtspClient.Connection.AudioConfigBytes, 4 + sec_len, RtspClient.Connection.AudioConfigBytes.Length - 4 - sec_len);
			// The parameter text is read as a decimal number and multiplied by 1000; for example,
			// "32" becomes 32000. The frame is built with little-endian bit order.
			sound = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(encodedData), int.Parse(sec) * 1000, GBitOrder.LittleEndian);
		}

		else if (string.Compare(format, EncodingFormats.AMR.ToString(), true) == 0)
		{
			sound = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(encodedData));
		}

		// When the format matches none of the four branches, sound is still null at this point and
		// nothing is passed on.
		if (sound == null) return;
		// Each audio frame is published through the static publisher and then passed to
		// PushSecondaryFrame.
		FrameProviderBase3.PublishRawFrame(sound);
		PushSecondaryFrame(sound);
	}

	protected virtual void OnMetadata(byte[] data) { }

	#endregion

	#endregion
}
/// <summary>
/// Owns the H.264 parser and publishes each frame it completes. The parser's handler is bound in
/// the constructor, so it is in place before any NAL unit arrives.
/// </summary>
public abstract class H264StreamBase : FrameProviderBase3 {

	#region Members

	protected H264StreamParser VideoDepacketizer = new H264StreamParser();

	#endregion

	#region Constructors

	public H264StreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { VideoDepacketizer.FrameHandler = OnH264Frame; }

	#endregion

	#region Methods

	#region Public

	/// <summary>
	/// New stream and metadata ids with zeroed timestamps mark each reopen as a new stream. This
	/// method always returns true.
	/// </summary>
	protected override bool OpenStream(CancellationToken cancellationToken) {
		VideoDepacketizer.Reset();
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0L;
		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;
		return true;
	}

	#endregion

	#region Protected

	/// <summary>
	/// Each parsed frame goes to the static publisher first and then to PushFrame.
	/// </summary>
	protected void OnH264Frame(RawH264Frame frame) {
		FrameProviderBase3.PublishRawFrame(frame);
		PushFrame(frame);
	}

	#endregion

	#endregion
}
/// <summary>
/// RTP provider that takes its RTSP port from the device's network page.
/// </summary>
public class RtspPortProbeCameraA : RtpStreamBase {

	#region Constructors

	/// <summary>
	/// The only setting here that differs from the base defaults. It is passed to the RTSP session
	/// together with the port found by the query.
	/// </summary>
	public RtspPortProbeCameraA(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { UseDefaultPort = false; }

	#endregion

	#region Methods

	#region Public

	/// <summary>
	/// Only Primary and Secondary stream types choose a path and port. Any other type leaves Path2
	/// and port as they were before the base OpenStream builds the session.
	/// </summary>
	protected override bool OpenStream(CancellationToken cancellationToken) {
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		if (subParams.StreamType == Gardalor.StreamTypes.Primary) { Path2 = GetStream1Path(); }
		else if (subParams.StreamType == Gardalor.StreamTypes.Secondary) { Path2 = GetStream2Path(); }
		return base.OpenStream(cancellationToken);
	}

	#endregion

	#region Protected

	protected string GetStream1Path() {
		// Each path lookup queries the device over HTTP. If QueryRtspPort returns null, int.Parse
		// throws here, before the base try block, so OpenStream ends with an exception rather than
		// false.
		port = int.Parse(QueryRtspPort());
		return "/medias1";
	}

	protected string GetStream2Path() {
		port = int.Parse(QueryRtspPort());
		return "/medias2";
	}

	#endregion

	#region Private

	/// <summary>
	/// Finds a line containing "RTSP", then the first line from there on containing "Port", which
	/// may be the same line. It returns the field StringHelper extracts after "Port:" with spaces
	/// as delimiters. If one RTSP line has no later Port line, the outer loop moves on to the next
	/// RTSP line.
	/// </summary>
	private string QueryRtspPort() {
		string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/html/network/index.cgi");
		string[] answ = CameraHttpClient3.GetLines(Credentials2, url);
		Logger.Log("Определение rtsp-порта." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + string.Join("\n", answ));

		for (int n = 0; n < answ.Length; n++) {
			if (answ[n].Contains("RTSP")) {
				for (int q = n; q < answ.Length; q++) {
					if (answ[q].Contains("Port")) {
						return StringHelper.GetFieldValue(answ[q], "Port:", new char[] { ' ' }, new char[] { ' ' });
					}
				}
			}
		}

		// Returned only when no RTSP line has a Port line at or after it.
		return null;
	}

	#endregion

	#region Static

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) { }

	#endregion

	#endregion
}
/// <summary>
/// Same port discovery as RtspPortProbeCameraA, built on RtspStreamProviderBase with keep-alive
/// switched off.
/// </summary>
public class RtspPortProbeCameraB : RtspStreamProviderBase {

	#region Constructors

	public RtspPortProbeCameraB(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { KeepAliveEnabled = false; }

	#endregion

	#region Methods

	#region Public

	/// <summary>
	/// Host and path are set here, before the base OpenStream runs, because the base call reads
	/// them.
	/// </summary>
	protected override bool OpenStream(CancellationToken cancellationToken) {
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		if (subParams.StreamType == Gardalor.StreamTypes.Primary) { Path2 = GetStream1Path(); }
		else if (subParams.StreamType == Gardalor.StreamTypes.Secondary) { Path2 = GetStream2Path(); }
		return base.OpenStream(cancellationToken);
	}

	#endregion

	#region Protected

	protected string GetStream1Path() {
		// The port is parsed as a decimal integer, so a reply such as "554" sets port to 554.
		port = int.Parse(QueryRtspPort());
		return "/medias1";
	}

	protected string GetStream2Path() {
		port = int.Parse(QueryRtspPort());
		return "/medias2";
	}

	#endregion

	#region Private

	/// <summary>
	/// Same search as the other probe classes: the first "Port" line at or after any "RTSP" line
	/// supplies the value.
	/// </summary>
	private string QueryRtspPort()
	{
		string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/html/network/index.cgi");
		string[] answ = CameraHttpClient3.GetLines(Credentials2, url);
		Logger.Log("Определение rtsp-порта." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + string.Join("\n", answ));

		for (int n = 0; n < answ.Length; n++)
		{
			if (answ[n].Contains("RTSP"))
			{
				for (int q = n; q < answ.Length; q++)
				{
					if (answ[q].Contains("Port"))
					{
						return StringHelper.GetFieldValue(answ[q], "Port:", new char[] { ' ' }, new char[] { ' ' });
					}
				}
			}
		}

		return null;
	}

	#endregion

	#region Static

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) { }

	#endregion

	#endregion
}
/// <summary>
/// Port discovery on RtpStreamBase with the default-port flag left on and RTSP keep-alive turned
/// off.
/// </summary>
public class RtspPortProbeCameraC : RtpStreamBase {

	#region Constructors

	/// <summary>
	/// EnableKeepAlive is read when OpenStream builds the RTSP session, so it must be set here in
	/// the constructor.
	/// </summary>
	public RtspPortProbeCameraC(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { EnableKeepAlive = false; }

	#endregion

	#region Methods

	#region Public

	protected override bool OpenStream(CancellationToken cancellationToken) {
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		if (subParams.StreamType == Gardalor.StreamTypes.Primary) { Path2 = GetStream1Path(); }
		else if (subParams.StreamType == Gardalor.StreamTypes.Secondary) { Path2 = GetStream2Path(); }
		return base.OpenStream(cancellationToken);
	}

	#endregion

	#region Protected

	protected string GetStream1Path() {
		// The lookup runs on every OpenStream, so each reconnect queries the device again for its
		// current port.
		port = int.Parse(QueryRtspPort());
		return "/medias1";
	}

	protected string GetStream2Path() {
		port = int.Parse(QueryRtspPort());
		return "/medias2";
	}

	#endregion

	#region Private

	/// <summary>
	/// Reads the network page through CameraHttpClient3 with Credentials2 and logs both the request
	/// and the full reply.
	/// </summary>
	private string QueryRtspPort()
	{
		string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/html/network/index.cgi");
		string[] answ = CameraHttpClient3.GetLines(Credentials2, url);
		Logger.Log("Определение rtsp-порта." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + string.Join("\n", answ));

		for (int n = 0; n < answ.Length; n++)
		{
			if (answ[n].Contains("RTSP"))
			{
				for (int q = n; q < answ.Length; q++)
				{
					if (answ[q].Contains("Port"))
					{
						return StringHelper.GetFieldValue(answ[q], "Port:", new char[] { ' ' }, new char[] { ' ' });
					}
				}
			}
		}

		// A null result here reaches int.Parse in GetStream1Path or GetStream2Path.
		return null;
	}

	#endregion

	#region Static

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) { }

	#endregion

	#endregion
}
