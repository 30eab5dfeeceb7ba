/*
 * Connects to a camera through a single RtspHttpStreamConnection and returns its result, logging
 * any exception and reporting it as false. SubscribeStreams hands the client three handlers. Video
 * bytes are split at H.264 start codes and fed into the inherited Dispatcher. Audio bytes become
 * sound frames chosen from the client's audio description. Connect must have created Connection
 * before SubscribeStreams runs.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MideDor.DevCon.J2000.Basic.RTP.Core;

using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpTunnelRtspFrameProvider : H264RtspFrameProvider {
	protected bool IsSecureTransport;
	protected RtspClient Connection;

	/// <summary>
	/// These flags default to true and are passed to the client constructor in Connect, so any
	/// change must happen before Connect runs.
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
	public HttpTunnelRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
	}

	protected override bool Connect() {
		RtspStreamType streamType = RtspStreamType.None;
		if (conParams.IsSoundOn) {
			streamType = RtspStreamType.VideoAndAudio;
		} else {
			streamType = RtspStreamType.VideoOnly;
		}

		base.Connect();

		try {
			// Port is used as it stands; this method does no port parsing and makes no second
			// attempt.
			Connection = new RtspHttpStreamConnection(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, EnableRetransmission, IsSecureTransport, EnableKeepAlive, EnableTimestampSync, conParams.IsIpv6Enabled);
			return Connection.Connect();
		} catch (Exception e) {
			Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
			return false;
		}
	}

	protected override void Disconnect() {
		try {
			// Connection is cleared only after Disconnect returns; if Disconnect throws, the
			// reference stays and the exception propagates.
			if (Connection != null) {
				Connection.Disconnect();
				Connection = null;
			}
		} catch (Exception) {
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

		// Splitting at H.264 start codes gives Dispatcher one piece per call, and only the last
		// piece carries isFrameEnd, so three parts are flagged false, false, then the incoming
		// flag.
		List<byte[]> parts = H264FrameSplitter.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
		if (parts.Count > 0) {
			for (int i = 0; i < parts.Count - 1; i++) {
				// FrameIndex is passed by ref, so the assembler can advance the provider's counter
				// across calls; OpenStream gives StreamId a new Guid on each open.
				Dispatcher.ProcessData(parts[i], 0, parts[i].Length, false, StreamId, ref FrameIndex);
			}

			Dispatcher.ProcessData(parts[parts.Count - 1], 0, parts[parts.Count - 1].Length, isFrameEnd, StreamId, ref FrameIndex);
		}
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

		// Description layout: a 4-byte machine-order length, that many UTF-8 bytes of format name,
		// then ASCII parameters; a length of 6 puts the parameters at byte 10.
		int nameLength = BitConverter.ToInt32(Connection.AudioDescription.Data, 0);
		string formatName = Encoding.UTF8.GetString(Connection.AudioDescription.Data, 4, nameLength).Trim();

		RawSoundFrame frame = null;
		// Case-insensitive match on four format names; if none matches, frame stays null and still
		// goes to UpdateStatistics and PublishSoundFrame.
		if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.RTPAAC.ToString(), true) == 0) {
			string parameters = Encoding.ASCII.GetString(Connection.AudioDescription.Data, 4 + nameLength, Connection.AudioDescription.Data.Length - 4 - nameLength);
			// config is read as hex, so 1408 becomes 5128; only bitrate may be absent, and it
			// defaults to 0 through TryParse.
			int config = int.Parse(ConfigParser.ExtractValue(parameters, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse(ConfigParser.ExtractValue(parameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLength = int.Parse(ConfigParser.ExtractValue(parameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(parameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			int.TryParse(ConfigParser.ExtractValue(parameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			frame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
		} else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G711.ToString(), true) == 0) {
			byte[] decoded = AudioTranscoder.Decode(data);
			if (decoded == null) {
				// A null from the decoder drops the packet.
				return;
			}
			frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
		} else if (string.Compare(formatName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0) {
			string bitrateText = System.Text.Encoding.ASCII.GetString(Connection.AudioDescription.Data, 4 + nameLength, Connection.AudioDescription.Data.Length - 4 - nameLength);
			// Parameter text times 1000, so "16" gives 16000.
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
		if (data == null || data.Length == 0) {
			return;
		}
	}
}
