/*
 * Sets up a camera stream provider that reads video and audio chunks from `ActiveStream` and
 * routes them to a video decoder and a sound dispatcher. Host, port and path are taken from the
 * connection address at construction. `PlaybackLoop` builds both sinks, wires their frame events
 * to the base handlers, and then blocks in `ActiveStream.ReceiveLoop` with this class's three
 * chunk callbacks. `ActiveStream` must therefore be assigned by a derived class before
 * `PlaybackLoop` runs.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Deprecated;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Utils.Network;

public abstract class StreamProviderBase9 : CameraStreamBase
{
	private VideoStreamDecoder videoSource;

	private AudioFrameDispatcher soundSource;

	protected ZalvarenStream ActiveStream;

	private readonly VideoCodec2 cameraSettings = new PlainVideoCodec();

	public StreamProviderBase9(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// The port falls back to "80" when the address has none; `int.Parse` throws
		// `FormatException` if the port text is not numeric.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
	}

	protected override void ClearSources()
	{
	}

	protected override void PlaybackLoop(CancellationToken token)
	{
		// The sinks are created here rather than in the constructor, so each playback run gets a
		// fresh decoder and dispatcher bound to the current `memoryManager`.
		videoSource = new VideoStreamDecoder(memoryManager);
		videoSource.FrameReceived += base.OnVideoFrame;
		soundSource = new AudioFrameDispatcher(memoryManager);
		soundSource.FrameReceived += base.OnSoundFrame;
		ActiveStream.ReceiveLoop(HandleVideoChunk, HandleAudioChunk, HandleMetadata, token);
	}

	protected void HandleMetadata(ByteDataChunk chunk)
	{
	}

	protected virtual void HandleVideoChunk(ByteDataChunk chunk, byte codecId)
	{
		// Null or empty chunks are dropped, so the decoder only sees chunks with data.
		if (!(chunk == null) && chunk.Length > 0)
		{
			videoSource.Submit(chunk, isMotionDetectionEncoded: true, cameraSettings);
		}
	}

	protected virtual void HandleAudioChunk(ByteDataChunk chunk, byte codecId)
	{
		// Audio is discarded whenever sound is off, even if the stream delivers it.
		if (chunk == null || !conParams.IsSoundOn)
		{
			return;
		}
		RemoveAudioMarkers(chunk);
		// G711a and G711u get their codecs, and G726 aborts the loop with an exception. Any other
		// id leaves `codec` null, and that null is what `PushPayload` receives.
		EncodingFormats encodingFormats = (EncodingFormats)codecId;
		CodecBase codec = null;
		switch (encodingFormats)
		{
		case EncodingFormats.G711a:
			codec = new G711ACodec();
			break;
		case EncodingFormats.G711u:
			codec = new G711UCodec();
			break;
		case EncodingFormats.G726:
			throw new NotSupportedException("Аудиокодек G726 не поддерживается");
		}
		soundSource.PushPayload(chunk, codec);
	}

	/// <summary>
	/// Each match shifts the rest of the chunk left over the four marker bytes, and the search then
	/// restarts with the searched length cut by four per removal. `Length` is reduced once at the
	/// end. For example, with `Length` 20 and one marker at index 6, bytes 10–19 move to 6–15 and
	/// `Length` becomes 16.
	/// </summary>
	private void RemoveAudioMarkers(ByteDataChunk chunk)
	{
		int removed = 0;
		byte[] marker = new byte[4] { 0, 1, 240, 0 };
		int index = ByteSearch.IndexOf2(chunk.Buffer, marker, chunk.BeginOffset, chunk.Length);
		while (index != -1)
		{
			Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset + index + marker.Length, chunk.Buffer, chunk.BeginOffset + index, chunk.Length - (index + marker.Length));
			removed++;
			index = ByteSearch.IndexOf2(chunk.Buffer, marker, chunk.BeginOffset, chunk.Length - removed * marker.Length);
		}
		chunk.Length -= removed * marker.Length;
	}
}
