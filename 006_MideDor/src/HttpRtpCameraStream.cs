/*
 * Receives a camera stream over RTP, first through an RtspStreamReceiver session and, if its
 * Connect returns false, through an RtpOverTcpSession2 built from the same arguments. The
 * rtpSession field links the calls: OpenRtpConnection creates it, StartReceiving passes it four
 * callbacks for video, sound, metadata and status payloads, and CloseConnection disconnects and
 * clears it. Video payloads are split on H.264 start codes and pushed to FrameDispatcher3. Sound
 * payloads become codec-specific frames chosen from the audio channel's FormatInfo.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utilities.Lib;
using System.Dynamic;
using Gardalor.Config;
using Gardalor.Common;
using Gardalor.Axis;
using System.Net.Sockets;
using System.IO;

public abstract class HttpRtpCameraStream : FrameProviderBase
{
	/// <summary>
	/// useTunnel is false by default and the enable flags below are true; all of them go into the
	/// session constructor, so changes made after OpenRtpConnection do not reach the current
	/// session.
	/// </summary>
	protected bool useTunnel;

	protected RtpSession3 rtpSession;

	protected bool enableRtcp = true;

	protected bool enableKeepAlive = true;

	protected bool enableVideoRecovery = true;

	protected bool enableAudioRecovery = true;

	/// <summary>
	/// Shared by the mu-law and A-law branches of HandleSoundData.
	/// </summary>
	protected G711Decoder soundPacketizer = new G711Decoder(RawG711UFrame.Granularity());

	public HttpRtpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override bool OpenRtpConnection()
	{
		// The sound setting gives VideoAndAudio or VideoOnly, and camera motion detection then
		// adds metadata: sound with detection becomes VideoaAndAudioAndMetadata, and no sound with
		// detection becomes VideoAndMetadata.
		NetworkStreamType networkStreamType = NetworkStreamType.None;
		if (this.conParams.IsSoundOn)
		{
			networkStreamType = NetworkStreamType.VideoAndAudio;
		}
		else
		{
			networkStreamType = NetworkStreamType.VideoOnly;
		}
		if (this.conParams.IsCamMDEnabled)
		{
			if (networkStreamType == NetworkStreamType.VideoAndAudio)
			{
				networkStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
			}
			else
			{
				networkStreamType = NetworkStreamType.VideoAndMetadata;
			}
		}
		base.OpenRtpConnection();
		bool result = false;
		// Only a false result triggers the fallback below; an exception from this Connect
		// propagates to the caller instead.
		this.rtpSession = new RtspStreamReceiver(this.conParams.Login, this.conParams.Password, networkStreamType, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.enableKeepAlive, this.useTunnel, this.enableRtcp, this.enableAudioRecovery, this.enableVideoRecovery, this.conParams.IsIpv6Enabled);
		result = this.rtpSession.Connect();
		if (!result)
		{
			Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
			this.rtpSession = new RtpOverTcpSession2(this.conParams.Login, this.conParams.Password, networkStreamType, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.enableKeepAlive, this.useTunnel, this.enableRtcp, this.enableAudioRecovery, this.enableVideoRecovery, this.conParams.IsIpv6Enabled);
			result = this.rtpSession.Connect();
		}
		return result;
	}

	protected override void CloseConnection()
	{
		try
		{
			if (this.rtpSession != null)
			{
				this.rtpSession.Disconnect();
				this.rtpSession = null;
			}
		}
		catch (Exception)
		{
			// Cleared before rethrowing, so a later close does not call Disconnect on the failed
			// session again.
			this.rtpSession = null;
			throw;
		}
	}

	protected override void StartReceiving()
	{
		// Needs a session from OpenRtpConnection; if rtpSession is null, this call throws.
		this.rtpSession.StartReceiveThread(new Action<byte[], bool>(this.HandleVideoData), new Action<byte[], bool>(this.HandleSoundData), new Action<byte[], bool>(this.HandleMetadata), new Action<byte[]>(this.HandleStatusData));
	}

	protected virtual void HandleVideoData(byte[] data, bool isFrameEnd)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}
		List<byte[]> list = FrameDepacketizer.SplitFrames(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
		if (list.Count > 0)
		{
			// Only the last piece carries isFrameEnd; for example, three pieces with isFrameEnd
			// true are pushed with false, false, true. FrameIndex goes by reference, so PushFrame
			// can advance it across calls.
			for (int i = 0; i != list.Count - 1; i++)
			{
				FrameDispatcher3.PushFrame(list[i], 0, list[i].Length, false, this.StreamId, ref this.FrameIndex);
			}
			FrameDispatcher3.PushFrame(list[list.Count - 1], 0, list[list.Count - 1].Length, isFrameEnd, this.StreamId, ref this.FrameIndex);
		}
	}

	protected virtual void HandleSoundData(byte[] data, bool marker)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}
		// FormatInfo holds a 4-byte length in machine byte order, then that many bytes of codec
		// name, then ASCII format parameters running to the end of the array.
		int nameLength = BitConverter.ToInt32(this.rtpSession.AudioChannel.FormatInfo, 0);
		string codecName = Encoding.UTF8.GetString(this.rtpSession.AudioChannel.FormatInfo, 4, nameLength).Trim();
		RawSoundFrame rawSoundFrame = null;
		// Names compare case-insensitively with the enum names; a codec that matches none of the
		// branches leaves rawSoundFrame null, and the payload is dropped.
		if (string.Compare(codecName, EncodingFormats.AAC.ToString(), true) == 0)
		{
			string value = Encoding.ASCII.GetString(this.rtpSession.AudioChannel.FormatInfo, 4 + nameLength, this.rtpSession.AudioChannel.FormatInfo.Length - 4 - nameLength);
			int config = int.Parse(ConfigParser.ExtractValue(value, "config", new char[]
			{
				'='
			}, new char[]
			{
				';'
			}), NumberStyles.AllowHexSpecifier);
			int sizeLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "SizeLength", new char[]
			{
				'='
			}, new char[]
			{
				';'
			}));
			int indexLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "IndexLength", new char[]
			{
				'='
			}, new char[]
			{
				';'
			}));
			int indexDeltaLengthFromSDP = int.Parse(ConfigParser.ExtractValue(value, "IndexDeltaLength", new char[]
			{
				'='
			}, new char[]
			{
				';'
			}));
			// Unlike the values above, bitrate is optional: TryParse leaves it at 0 when it is
			// missing or not a number.
			int bitrate = 0;
			int.TryParse(ConfigParser.ExtractValue(value, "bitrate", new char[]
			{
				'='
			}, new char[]
			{
				';'
			}), out bitrate);
			rawSoundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLengthFromSDP, indexLengthFromSDP, sizeLengthFromSDP, bitrate);
		}
		else if (string.Compare(codecName, EncodingFormats.G711_u.ToString(), true) == 0)
		{
			byte[] samplesU = this.soundPacketizer.Process(data);
			if (samplesU == null)
			{
				return;
			}
			rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(samplesU));
		}
		else if (string.Compare(codecName, EncodingFormats.G711_a.ToString(), true) == 0)
		{
			byte[] samplesA = this.soundPacketizer.Process(data);
			if (samplesA == null)
			{
				return;
			}
			rawSoundFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(samplesA));
		}
		else if (string.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0)
		{
			string value2 = Encoding.ASCII.GetString(this.rtpSession.AudioChannel.FormatInfo, 4 + nameLength, this.rtpSession.AudioChannel.FormatInfo.Length - 4 - nameLength);
			// The parameter text must be a bare integer and is scaled by 1000, so "32" gives
			// 32000.
			rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(value2) * 1000, GBitOrder.LowBitFirst);
		}
		else if (string.Compare(codecName, EncodingFormats.GSM_AMR.ToString(), true) == 0)
		{
			rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
		}
		if (rawSoundFrame == null)
		{
			return;
		}
		FrameProviderBase2.RegisterFrame(rawSoundFrame);
		base.OnSoundFrame(rawSoundFrame);
	}

	protected virtual void HandleMetadata(byte[] data, bool marker)
	{
		if (data != null)
		{
			bool hasData = data.Length != 0;
		}
	}

	protected virtual void HandleStatusData(byte[] data)
	{
		if (data != null)
		{
			bool hasData = data.Length != 0;
		}
	}
}
