/*
 * Abstract RTSP frame providers that connect to a camera, receive raw video and audio payloads,
 * and turn them into frames for the shared frame buffer. RtspStreamBase resets the stream and
 * channel identifiers on each Init and sends H.264 frames completed by its FrameAssembler7 to the
 * buffer. FallbackRtspStream first tries an HTTP-tunnelled client on the address port (80 when
 * none is given); if that throws or fails to connect, it retries over TCP on port 554.
 * HttpRtspStream connects only through TcpRtspClient2 on the configured Port. Init must succeed
 * before FrameProcessing, which hands both callbacks to the client, and DeInit stops and drops the
 * client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Deprecated;
using Basic.Utils.Network;

// базовый класс
public abstract class FallbackRtspStream : RtspStreamBase
{
	/// <summary>
	/// Created in Init, read by the sound callback for format metadata, and stopped and cleared in
	/// DeInit.
	/// </summary>
	protected RtspClientBase4 camSRV;
	/// <summary>
	/// One decoder serves both PCMU and PCMA payloads.
	/// </summary>
	protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

	public FallbackRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : 
			base(conParams, subParams) {}

	// инициализация объекта
	protected override bool Init() { 
		// Resets the assembler, stream and channel ids and counters; its result is always true, so
		// it is ignored.
		base.Init();
		bool suc = false;

		// сначала попытка подключиться к камере через RTP over Http
		try {
			// When the address has no port, "80" is used; a non-numeric port makes Int32.Parse
			// throw, which is caught below and leads to the TCP attempt.
			Port = Int32.Parse(NetworkAddressHelper.AddressByParts(conParams.Address, AddressPart.Port, "80"));
			if (conParams.IsSoundOn) {
				camSRV = new HttpRtspClient(
					conParams.Login, conParams.Password,
							MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio,
							Host, Port, Path,
							conParams.IsNarrow, conParams.IsIpv6Enabled
				);
			} else {
				camSRV = new HttpRtspClient(
					conParams.Login, conParams.Password,
					MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly,
					Host, Port, Path,
					conParams.IsNarrow, conParams.IsIpv6Enabled
			);
			}
			// suc stays false if either the constructor or Connect throws.
			suc = camSRV.Connect();
		} catch (Exception xp) {
			Logger.AddError(
				xp, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP."
			);
		}

		// при не удачном стучании через http делается попытка 
		// подключения к камере по TCP
		if (!suc) {
			// The HTTP client is stopped before it is replaced; errors here are only logged, so
			// the TCP attempt still runs.
			try {
				if (camSRV != null) {
					camSRV.Stop();
					camSRV = null;
				}
			} catch (Exception xp) {
				Logger.AddError(xp.Message);
			}

			// Port keeps the value 554 after Init returns.
			Port = 554;

			if (conParams.IsSoundOn) {
				camSRV = new TcpRtspClient2(
					conParams.Login, conParams.Password,
							MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio,
							Host, Port, Path,
							conParams.IsNarrow, conParams.IsIpv6Enabled
				);
			} else {
				camSRV = new TcpRtspClient2(
					conParams.Login, conParams.Password,
							MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly,
							Host, Port, Path,
							conParams.IsNarrow, conParams.IsIpv6Enabled
				);
			}
			// Exceptions from the TCP attempt are not caught here and leave Init.
			suc = camSRV.Connect();
		}

		return suc;
	}

	// деинициализация объекта
	protected override void DeInit() {
		try {
			if (camSRV != null) {
				camSRV.Stop();
				camSRV = null;
			}
		} catch (Exception) {
			// The client is cleared before rethrowing, so the next Init starts without a stale
			// client.
			camSRV = null;
			throw;
		}
	}

	protected override void FrameProcessing() {
		// The client calls OnGetVideoFrame and OnGetSoundFrame as payloads arrive; camSRV must
		// have been set by a successful Init.
		camSRV.GetStreamAsync(OnGetVideoFrame, OnGetSoundFrame);
	}

	protected virtual void OnGetVideoFrame(byte[] body, bool isKeyFrame) {
		if (body == null || body.Length == 0) {
			return;
		}

		// могут быть уже сразу грабленные кадры
		List<byte[]> lst = FrameSplitter6.SplitBytes(
			body, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264)
		);

		// Only the last piece carries isKeyFrame. For example, a body split into three pieces
		// passes false, false, then isKeyFrame. FrameIndex is passed by ref so the assembler can
		// advance it, and completed frames come back through DoVideoFrameGrabed.
		if (lst.Count > 0) {
			for (int i = 0; i < lst.Count - 1; i++) {
				Assembler.CheckBody(lst[i], 0, lst[i].Length, false, StreamId, ref FrameIndex);
			}
			Assembler.CheckBody(
						lst[lst.Count - 1], 0, lst[lst.Count - 1].Length,
						isKeyFrame, StreamId, ref FrameIndex
			);
		}
	}

	protected virtual void OnGetSoundFrame(byte[] body, bool isKeyFrame) {
		if (body == null || body.Length == 0) {
			return;
		}

		// soundBuff starts with a 4-byte length read in machine byte order, then that many bytes
		// of format name, then the format parameters. With metaLen 3 and the name "AAC", the
		// parameter text starts at offset 7.
		int metaLen = BitConverter.ToInt32(camSRV.txPack.soundBuff, 0);
		string metaStr = Encoding.UTF8.GetString(camSRV.txPack.soundBuff, 4, metaLen).Trim();

		RawSoundFrame raw = null;
		if (string.Compare(metaStr, EncodingFormats.AAC.ToString(), true) == 0) {
			string extMeta = Encoding.ASCII.GetString(
				camSRV.txPack.soundBuff, 4 + metaLen, camSRV.txPack.soundBuff.Length - 4 - metaLen
			);
			// config is parsed as hex. SizeLength, IndexLength and IndexDeltaLength go through
			// int.Parse, which throws on text that is not a number. Bitrate uses TryParse, so it
			// becomes 0 when it cannot be parsed.
			int aacConf = int.Parse(
				ConfigParser.ExtractValue(extMeta, "config", new char[] { '=' }, new char[] { ';' }),
				System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLen = int.Parse(ConfigParser.ExtractValue(extMeta, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLen = int.Parse(ConfigParser.ExtractValue(extMeta, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLen = int.Parse(ConfigParser.ExtractValue(extMeta, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			int.TryParse(ConfigParser.ExtractValue(extMeta, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			raw = new RawRTPAACFrame(
					ReferencedBytes.CreateReferencedBytesFrom(body), aacConf,
					indexDeltaLen, indexLen, sizeLen, bitrate
			);
		} else if (string.Compare(metaStr, EncodingFormats.PCMU.ToString(), true) == 0) {
			// A null result means no PCM is ready from this payload, so nothing is emitted.
			byte[] lpcm = g711Decoder.GetLPCMAudio(body);
			if (lpcm == null) {
				return;
			}

			raw = new RawG711UFrame(
					ReferencedBytes.CreateReferencedBytesFrom(lpcm)
			);
		} else if (string.Compare(metaStr, EncodingFormats.PCMA.ToString(), true) == 0) {
			byte[] lpcm = g711Decoder.GetLPCMAudio(body);
			if (lpcm == null) {
				return;
			}

			raw = new RawG711AFrame(
					ReferencedBytes.CreateReferencedBytesFrom(lpcm)
			);
		} else if (string.Compare(metaStr, EncodingFormats.G726.ToString(), true) == 0) {
			// The parameter text is read as a bitrate in kbit/s and scaled to bit/s, so "32"
			// becomes 32000.
			string br = Encoding.ASCII.GetString(
				camSRV.txPack.soundBuff, 4 + metaLen, camSRV.txPack.soundBuff.Length - 4 - metaLen
			);
			raw = new RawG726Frame(
				ReferencedBytes.CreateReferencedBytesFrom(body),
				int.Parse(br) * 1000, GBitOrder.LeastSignificantFirst
			);
		} else if (string.Compare(metaStr, EncodingFormats.AMR.ToString(), true) == 0) {
			raw = new RawGSMAMRFrame(
				ReferencedBytes.CreateReferencedBytesFrom(body)
			);
		}

		FrameProviderBase2.AddToBuffer(raw);
		base.OnFrameAvaible(raw);
	}
}

// основной 
public abstract class HttpRtspStream : RtspStreamBase
{
	/// <summary>
	/// Set only by Init; FrameProcessing and the sound callback dereference it.
	/// </summary>
	protected RtspClientBase4 camSRV;
	protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

	public HttpRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : 
			base(conParams, subParams) {}

	// инициализация объекта
	protected override bool Init() {
		// Clears the assembler and renews the ids before connecting.
		base.Init();
		try {
			if (conParams.IsSoundOn) {
				camSRV = new TcpRtspClient2(
							conParams.Login, conParams.Password,
							MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio,
							Host, Port, Path,
							conParams.IsNarrow, conParams.IsIpv6Enabled
				);
			} else {
				camSRV = new TcpRtspClient2(
					conParams.Login, conParams.Password,
					MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly,
					Host, Port, Path,
					conParams.IsNarrow, conParams.IsIpv6Enabled
				);
			}

			// Any exception from construction or Connect is logged below and Init returns false;
			// there is no fallback transport.
			return camSRV.Connect();
		} catch (Exception xp) {
			Logger.AddError(
				$"Неудачное установление соединения с камерой.\n{xp.ToString()}"
			);
		}

		return false;
	}

	// деинициализция объекта
	protected override void DeInit() {
		try {
			if (camSRV != null) {
				camSRV.Stop();
				camSRV = null;
			}
		} catch (Exception) {
			// If Stop throws, camSRV keeps the old client and the exception propagates.
			throw;
		}
	}

	protected override void FrameProcessing() {
		// Requires a successful Init, since camSRV is null otherwise.
		camSRV.GetStreamAsync(OnGetVideoFrame, OnGetSoundFrame);
	}

	protected virtual void OnGetVideoFrame(byte[] body, bool isKeyFrame) {
		if (body == null || body.Length == 0) {
			return;
		}

		// могут быть уже сразу грабленные кадры
		List<byte[]> lst = FrameSplitter6.SplitBytes(
			body, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264)
		);

		if (lst.Count > 0) {
			for (int i = 0; i < lst.Count - 1; i++) {
				// Same splitting as in FallbackRtspStream: every piece but the last is passed as a
				// non-key frame.
				Assembler.CheckBody(lst[i], 0, lst[i].Length, false, StreamId, ref FrameIndex);
			}
			Assembler.CheckBody(
						lst[lst.Count - 1], 0, lst[lst.Count - 1].Length, 
						isKeyFrame, StreamId, ref FrameIndex
			);
		}
	}

	protected virtual void OnGetSoundFrame(byte[] body, bool isKeyFrame) {
		if (body == null || body.Length == 0) {
			return;
		}

		// Same soundBuff layout: a 4-byte name length, the format name, then the parameter text
		// used by AAC and G726.
		int metaLen = BitConverter.ToInt32(camSRV.txPack.soundBuff, 0);
		string metaStr = Encoding.UTF8.GetString(camSRV.txPack.soundBuff, 4, metaLen).Trim();

		RawSoundFrame raw = null;
		if (string.Compare(metaStr, EncodingFormats.AAC.ToString(), true) == 0) {
			string extMeta = Encoding.ASCII.GetString(
				camSRV.txPack.soundBuff, 4 + metaLen, camSRV.txPack.soundBuff.Length - 4 - metaLen
			);
			int aacConf = int.Parse(
				ConfigParser.ExtractValue(extMeta, "config", new char[] { '=' }, new char[] { ';' }),
				System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLen = int.Parse(ConfigParser.ExtractValue(extMeta, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLen = int.Parse(ConfigParser.ExtractValue(extMeta, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLen = int.Parse(ConfigParser.ExtractValue(extMeta, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			// A bitrate that cannot be parsed leaves 0.
			int.TryParse(ConfigParser.ExtractValue(extMeta, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			raw = new RawRTPAACFrame(
					ReferencedBytes.CreateReferencedBytesFrom(body),
					aacConf, indexDeltaLen, indexLen, sizeLen, bitrate
			);
		} else if (string.Compare(metaStr, EncodingFormats.PCMU.ToString(), true) == 0) {
			byte[] lpcm = g711Decoder.GetLPCMAudio(body);
			if (lpcm == null) {
				return;
			}

			raw = new RawG711UFrame(
					ReferencedBytes.CreateReferencedBytesFrom(lpcm)
			);
		} else if (string.Compare(metaStr, EncodingFormats.PCMA.ToString(), true) == 0) {
			byte[] lpcm = g711Decoder.GetLPCMAudio(body);
			if (lpcm == null) {
				return;
			}

			raw = new RawG711AFrame(
					ReferencedBytes.CreateReferencedBytesFrom(lpcm)
			);
		} else if (string.Compare(metaStr, EncodingFormats.G726.ToString(), true) == 0) {
			string br = Encoding.ASCII.GetString(
				camSRV.txPack.soundBuff, 4 + metaLen, camSRV.txPack.soundBuff.Length - 4 - metaLen
			);
			// The G726 parameter text is kbit/s and is multiplied by 1000.
			raw = new RawG726Frame(
				ReferencedBytes.CreateReferencedBytesFrom(body),
				int.Parse(br) * 1000, GBitOrder.LeastSignificantFirst
			);
		} else if (string.Compare(metaStr, EncodingFormats.AMR.ToString(), true) == 0) {
			raw = new RawGSMAMRFrame(
				ReferencedBytes.CreateReferencedBytesFrom(body)
			);
		}

		FrameProviderBase2.AddToBuffer(raw);
		base.OnFrameAvaible(raw);
	}
}

// самый базовый
public abstract class RtspStreamBase : FrameProviderBase2
{
	// объект простой склейки кадров
	protected FrameAssembler7 Assembler = new FrameAssembler7();
	
	public RtspStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : 
			base(conParams, subParams) {
		// Every H.264 frame the assembler completes is routed to the buffer and subscribers
		// through DoVideoFrameGrabed.
		Assembler.OnVideoFrameGrabled = DoVideoFrameGrabed;
	}

	// получен полный видео кадр
	protected void DoVideoFrameGrabed(RawH264Frame raw) {
		// The frame is buffered before subscribers are notified.
		FrameProviderBase2.AddToBuffer(raw);
		base.OnVideoFrameAvaible(raw);
	}

	// инициализация объекта
	protected override bool Init() {
		// Clearing drops partial frame data left from a previous connection.
		Assembler.Clear();
		// Each Init gets new stream and channel ids and zeroed counters, so frames after a
		// reconnect are not numbered as a continuation of the old stream.
		StreamId = Guid.NewGuid();
		FrameIndex = 0;
		ChannelId = Guid.NewGuid();
		ChannelSequence = 0;
		return true;
	}
}
