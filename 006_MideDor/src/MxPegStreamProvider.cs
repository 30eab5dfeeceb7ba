/*
 * Reads an MxPEG HTTP stream and splits each packet into a JPEG frame and trailing data. A packet
 * that doesn't begin with a JPEG start-of-image marker is reported as a stream error. A packet
 * ending in end-of-image goes whole to the frame dispatcher. Otherwise the frame ends where
 * end-of-image is directly followed by FF ED, and the bytes after it are appended to the audio
 * sink through the accumulator created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.Http;
using Basic.Protocols.RtspRtp.Rtsp;

using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;

class MxPegStreamProvider : ArchivePlaybackStreamBase
{
	private static readonly byte[] _mxpegHeaderBeginSeparator = new byte[]
	{
		0xFF,
		0xED
	};

	/// <summary>
	/// This separator marks a frame end inside a packet, unlike a plain end-of-image at the
	/// packet's tail.
	/// </summary>
	private static readonly byte[] _midFrameSeparatorBytes = ByteArrayJoiner.Combine
		(CommonJpegData.EndOfImageBytes, _mxpegHeaderBeginSeparator);

	public MxPegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_packetParser = new ByteAccumulator();
		HttpParser.SetParserMode(HttpParserMode.IgnoreHeaderForce);
	}

	protected override string GetStreamPath()
	{
		StringBuilder sb = new StringBuilder("/control/faststream.jpg?stream=MxPEG&needlength&fps=0.00&framestep=1&iframerefresh=4");

		if (subParams.StreamType == StreamTypes.Preview)
		{
			sb.Append("&preview");
		}

		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resStr = ResolutionFormatter.ToCameraString(subParams.VideoResolution);
			sb.AppendFormat("&size={0}", resStr);
		}

		return sb.ToString();
	}

	protected override void ProcessPacket(ByteDataChunk chunk, string boundary,
	                                      Dictionary<string, string> headers)
	{
		bool isSOI = RtspResponseParser.StartsWith(chunk, CommonJpegData.StartOfImageBytes);

		if (!isSOI)
		{
			ErrorReporter.OnStreamError("MxPEG", "Unexpected format of frame packet.", false);
			return;
		}

		bool isEOI = RtspResponseParser.EndsWith(chunk, CommonJpegData.EndOfImageBytes);

		if (isEOI)
		{
			FrameDispatcher.ProcessJpegFrame(chunk, true, FrameStreamBuffer);
			return;
		}

		// MxPEG processing
		int actionFrameIndex = RtspResponseParser.FirstIndexOf(chunk, _midFrameSeparatorBytes);

		// A packet with a start marker but neither a trailing end-of-image nor the separator is
		// dropped silently.
		if (actionFrameIndex == -1)
		{
			return;
		}

		// actionFrameIndex indexes chunk.Buffer, so the frame length is taken relative to
		// BeginOffset. With BeginOffset 100, the separator at 600 and the two-byte JPEG end
		// marker, the frame spans 502 bytes.
		int eoiIndex = actionFrameIndex + CommonJpegData.EndOfImageBytes.Length;
		int eoiIndexRel = eoiIndex - chunk.BeginOffset;

		// proccessing current frame
		FrameDispatcher.ProcessJpegFrame(chunk.Buffer, chunk.BeginOffset, eoiIndexRel, true, FrameStreamBuffer);

		// The 16 bytes after the end marker are skipped, so the count shrinks by the same 16.
		// Continuing the example with a chunk length of 800, 282 bytes are appended starting at
		// buffer index 618.
		int nextSofIndex = eoiIndex + 16;
		int additionalBytesCount = chunk.Length - eoiIndexRel - 16;

		// processing additional bufffer
		AudioFrameSink.AppendData(chunk.Buffer, nextSofIndex, additionalBytesCount, _packetParser);
	}
}
