/*
 * Opens an RTSP session to a camera in two attempts, first through RtspHttpConnection and then, if
 * that fails, through HttpTunnelRtspClient. Connect leaves the successful or last tried client in
 * Connection, SubscribeStreams hands that client the three handlers, and Disconnect tears it down,
 * so Connect has to run before SubscribeStreams. Video bytes are written straight to Receiver.
 * Audio bytes are wrapped in a sound frame chosen from the client's audio description and
 * published through the base class.
 */
using System;

using MideDor.DevCon.J2000.Basic.RTP.Core;

using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utility;

/// <summary>
/// Базовый класс для Decoder HTTP подключения.
/// </summary>
public abstract class FallbackRtspFrameProvider : FrameStreamBase {
	protected bool IsSecureTransport;
	protected RtspClient Connection;

	/// <summary>
	/// These three flags all default to true and are passed to both client constructors in Connect,
	/// so a subclass must change them before Connect runs.
	/// </summary>
	protected bool EnableKeepAlive = true;
	protected bool EnableRetransmission = true;
	protected bool EnableTimestampSync = true;

	protected G711Decoder AudioTranscoder = new G711Decoder(RawG711UFrame.Granularity());
	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="conParams">Параметры соединения.</param>
	/// <param name="subParams">Перечень доступных видеопотоков.</param>
	public FallbackRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
	}

	protected override bool Connect() {
		MideDor.DevCon.J2000.Basic.RTP.Core.RtspStreamType streamType = RtspStreamType.None;
		if (conParams.IsSoundOn) {
			streamType = RtspStreamType.VideoAndAudio;
		} else {
			streamType = RtspStreamType.VideoOnly;
		}

		base.Connect();

		bool connected = false;
		// int.Parse throws on a port that is not numeric, and Connect does not catch it; the two
		// port lookups differ only in their fallback text, "80" here and "554" below.
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80")); //Установим стандартный порт.
		RtspUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

		//TCP over HTTP.
		Connection = new RtspHttpConnection(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, EnableRetransmission, IsSecureTransport, EnableKeepAlive, EnableTimestampSync, conParams.IsIpv6Enabled);
		// A false result leads to a second attempt; if both fail, Connection still holds the
		// second client and false is returned.
		connected = Connection.Connect();
		// TCP over TCP.
		if (!connected) {
			Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

			Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
			RtspUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

			Connection = new HttpTunnelRtspClient(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, EnableRetransmission, IsSecureTransport, EnableKeepAlive, EnableTimestampSync, conParams.IsIpv6Enabled);
			connected = Connection.Connect();
		}

		return connected;
	}

	protected override void Disconnect() {
		try {
			// The reference is dropped before rethrowing, so a later call does not retry
			// Disconnect on the same client.
			if (Connection != null) {
				Connection.Disconnect();
				Connection = null;
			}
		} catch (Exception) {
			Connection = null;
			throw;
		}
	}

	protected override void SubscribeStreams() {
		Connection.Subscribe(OnVideoData, OnAudioData, OnControlData);
	}

	/// <summary>
	/// Обработчик получения данных о кадре из корутины дешифровки видеопотока.
	/// </summary>
	/// <param name="data">Данные видеокадра.</param>
	/// <param name="isFrameEnd">Признак конца кадра. False - кадр получен частично, True - кадр получен полностью.</param>
	protected virtual void OnVideoData(byte[] data, bool isFrameEnd) {
		if (data == null || data.Length == 0) {
			return;
		}

		Receiver.Write(data, 0, data.Length);
	}

	/// <summary>
	/// Обработчик получения данных о кадре из корутины дешифровки аудиопотока.
	/// </summary>
	/// <param name="data">Данные аудиокадра.</param>
	/// <param name="isFrameEnd">Признак конца кадра. False - кадр получен частично, True - кадр получен полностью.</param>
	protected virtual void OnAudioData(byte[] data, bool isFrameEnd) {
		if (data == null || data.Length == 0) {
			return;
		}

		// Description layout: a 4-byte length read with BitConverter in machine byte order, then
		// that many UTF-8 bytes of format name, then the rest as ASCII parameters; a length of 6
		// puts the name in bytes 4 to 9 and the parameters from byte 10.
		int nameLength = BitConverter.ToInt32(Connection.AudioDescription.Data, 0);
		string formatName = System.Text.Encoding.UTF8.GetString(Connection.AudioDescription.Data, 4, nameLength).Trim();

		RawSoundFrame frame = null;
		// Names are compared case-insensitively against four enum names; if none matches, frame
		// stays null and is still handed to UpdateStatistics and PublishSoundFrame.
		if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.RTPAAC.ToString(), true) == 0) {
			string parameters = System.Text.Encoding.ASCII.GetString(Connection.AudioDescription.Data, 4 + nameLength, Connection.AudioDescription.Data.Length - 4 - nameLength);
			// config is parsed as hex, so "config=1408" gives 0x1408, which is 5128; the three
			// length values below must parse as decimal, or int.Parse throws.
			int config = int.Parse(ConfigParser.ExtractValue(parameters, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse(ConfigParser.ExtractValue(parameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLength = int.Parse(ConfigParser.ExtractValue(parameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(parameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			// A missing or malformed bitrate leaves 0, because TryParse sets its out value to 0 on
			// failure.
			int.TryParse(ConfigParser.ExtractValue(parameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			frame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
		} else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G711.ToString(), true) == 0) {
			byte[] decoded = AudioTranscoder.Decode(data);
			// A null from the decoder drops this packet, and no frame is published for it.
			if (decoded == null) {
				return;
			}
			frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
		} else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0) {
			string bitrateText = System.Text.Encoding.ASCII.GetString(Connection.AudioDescription.Data, 4 + nameLength, Connection.AudioDescription.Data.Length - 4 - nameLength);
			// The whole parameter text is read as one number and multiplied by 1000, so "32"
			// becomes 32000.
			frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), (int.Parse(bitrateText) * 1000), Gardalor.Frames.Sound.GBitOrder.BigEndian);
		} else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.GSM.ToString(), true) == 0) {
			frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
		}

		FrameProviderBase2.UpdateStatistics(frame); //для отдачи битрейта в отладочную информацию.
		base.PublishSoundFrame(frame); //для видеоархиватора.
	}

	/// <summary>
	/// Обработчик получения данных о кадре из корутины дешифровки служебного потока.
	/// </summary>
	/// <param name="data">Данные служебного кадра.</param>
	protected virtual void OnControlData(byte[] data) {
	}
}
