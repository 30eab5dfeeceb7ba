/*
 * Reads an MPEG-4 video stream over HTTP and forwards video chunks to a frame assembler, plus
 * audio chunks to a sound receiver when sound is on. ProcessStream takes one of two read paths.
 * With sound, a content-type reader sorts chunks into video and audio as the MJPEG provider does.
 * Without sound, a border reader built from StreamParser returns chunks that all go to the video
 * path. CreatePatternMatcher gives the base a matcher over DataStream set up with the two static
 * byte patterns. Mpeg4RtspStream builds the URL from the "/mpeg4" path and the audio and speed
 * query, and offers the same static resolution request.
 */
using System;
using Basic.Data;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device.CameraService;
using Basic.Parsing.TransportLevel.Pattern;
using System.Net;
using System.Collections.Specialized;
using Basic.Utils.Network;

/// <summary>
/// Реализация получения видеопотока наблюдательной камеры MideDor по протоколу MPEG4. Использует поток RealTime для получения видеопотока.
/// </summary>
public abstract class RtspStreamBase2 : BaseFrameProvider {
	/// <summary>
	/// Byte patterns handed to the border matcher to cut the stream; static, so every instance
	/// shares them.
	/// </summary>
	private static readonly byte[] _vopStartCode = new byte[] { 0x00, 0x00, 0x01, 0xB6 };
	private static readonly byte[] _userDataStartCode = new byte[] { 0x00, 0x00, 0x01, 0xB2, 0x43 };

	/// <summary>
	/// One codec context, passed with every video chunk in both read paths.
	/// </summary>
	private readonly IFrameContext _chunkPool = new RawVideoCodec();

	private FrameAssembler3 _rdp;
	private SoundReceiver _rds;

	protected RtspStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
	}

	protected override void ProcessStream() {
		// The assembler is created before the branch, so both read paths can submit video.
		this._rdp = new FrameAssembler3(this.ReferencedBytes);
		this._rdp.FrameReceived += this.OnVideoFrameParsed;

		// The sound receiver exists only in this branch, and ProcessSoundChunk is called only from
		// here, so _rds is always set when it is used.
		if (this.conParams.IsSoundOn) {
			this._rds = new SoundReceiver(this.ReferencedBytes);
			this._rds.SoundFrameReceived += this.OnSoundFrameReceived;

			MediaChunkReader rec1 = new MediaChunkReader(this.DataStream);

			while (!this.IsStopping)
			{
				ByteDataChunk tmp1 = rec1.ReceiveDataChunk();
				// Chunks typed "video" or "mpeg4" go to the assembler; a chunk that is neither
				// video nor audio is dropped.
				if (rec1.GetContentType().Contains("video") || rec1.GetContentType().Contains("mpeg4")) {
					RetransmitVideo(tmp1);
				}
				else if (rec1.GetContentType().Contains("audio")) {
					this.ProcessSoundChunk(tmp1, rec1);
				}
			}
		}
		else
		{
			// Without sound there is no content-type sorting; each chunk returned by the border
			// reader is treated as video.
			IChunkSource rec1 = ServiceLocator.CreateBorderReader<IChunkSource>(this.StreamParser);

			while (true)
			{
				ByteDataChunk tmp1 = rec1.ReceiveDataChunk();
				RetransmitVideo(tmp1);
			}
		}
	}

	/// <summary>
	/// Both patterns and the border placement option go to the matcher together with the raw
	/// DataStream.
	/// </summary>
	protected override ChunkParser CreatePatternMatcher() {
		return new BorderPatternMatcher(
			this.DataStream,
			_vopStartCode,
			_userDataStartCode,
			IncomingBorder.After);
	}

	private void RetransmitVideo(ByteDataChunk b) {
		this._rdp.Submit(b, true, this._chunkPool);
	}

	private void ProcessSoundChunk(ByteDataChunk b, MediaChunkReader httpReceiverJpg) {
		// PCMU uses the default sound format; adpcm reads its bit rate from the content type.
		if (httpReceiverJpg.GetContentType().Contains("PCMU")) {
			//На данном этапе сформировавшийся звуковой фрейм G711 -> Азарус.
			this._rds.ReceiveFrame(b, new BasicSoundFormat());
		}
		else if (httpReceiverJpg.GetContentType().Contains("adpcm")) {
			// If the text between '/' and 'k' after "audio" is "24", the format gets 24000,
			// little-endian order and 8000; non-numeric text makes int.Parse throw.
			string tmpParseString = ConfigParser.ExtractValue(httpReceiverJpg.GetContentType(), "audio", new char[] { '/' }, new char[] { 'k' });
			this._rds.ReceiveFrame(b, new TimedAudioFormat(int.Parse(tmpParseString) * 1000, GBitOrder.LittleEndian, 8000));
		}
		else {
			// Any other audio type throws out of ProcessStream, which stops the sound-branch loop.
			throw new SubStreamException("Неизвестный аудиокодек " + httpReceiverJpg.GetContentType());
		}
	}
}

/// <summary>
/// Менеджер RealTime потока камеры MideDor по протоколу MPEG4.
/// </summary>
public class Mpeg4RtspStream : RtspStreamBase2 {
	/// <summary>
	/// With sound on and frame rate 15 the collection holds audioin=on and speed=15; with sound off
	/// and the camera frame rate in use it stays empty.
	/// </summary>
	private string BuildQuery() {
		NameValueCollection querayParams = new NameValueCollection();
		if (this.conParams.IsSoundOn)
			querayParams.Add("audioin", "on");

		if (!this.subParams.IsUsingCamFrameRateSetting)
			querayParams.Add("speed", this.subParams.LiveFrameRate.ToString());

		string query_ = QueryStringBuilder.ToQueryString(querayParams);
		if (string.IsNullOrEmpty(query_))
			query_ = "";

		return query_;
	}

	public Mpeg4RtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
		this.Host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
		this.Port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));

		if (subParams.StreamType == StreamTypes.Video)
			this.Path = this.GetStreamPath();
		else if (subParams.StreamType == StreamTypes.Frame)
			this.Path = this.GetSnapshotPath();

		// The query follows the path directly, so its form depends on the text returned by
		// QueryStringBuilder.
		this.ContentBase = string.Format("http://{0}:{1}{2}{3}", this.Host, this.Port, this.Path, this.BuildQuery());
	}

	protected override string GetStreamPath() {
		return "/mpeg4";
	}

	protected override string GetSnapshotPath() {
		return "/image2";
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
		NetworkCredential netcr = new NetworkCredential(conParams.Login, conParams.Password);

		string host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
		int port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));
		string stringResponse;

		// Only the width before the first 'x' is sent, e.g. "1280x720" gives imagesize=1280,1; the
		// request and the camera's reply are both logged.
		if (!subParams.IsUsingCamResolutionSetting) {
			string parameter = ResolutionFormatter.ConvertToStringText(subParams.VideoResolution);
			parameter = parameter.Substring(0, parameter.IndexOf("x"));
			stringResponse = HttpHelper3.MakeCameraCgiRequest(netcr, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, parameter));
			Logger.StatusMessage("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, parameter) + Environment.NewLine + "Ответ: " + stringResponse);
		}
	}
}
