/*
 * Feeds a camera's video and audio into frame decoders. OpenStream builds a MideDorConnection on
 * the configured control and stream ports. PlaybackLoop creates the decoders, submits a prepared
 * header to each video decoder, then hands the connection callbacks that run until the stream ends
 * or the token is cancelled. HandleCompleteData routes video chunks to the main or extra decoder,
 * and OnSoundChunk routes sound to the audio dispatcher. Decoded frames come back through the
 * CreateFrame handlers and are pushed to channel streams, while the PTZ controller writes to the
 * same connection's control stream.
 */
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using System;
using System.IO;
using System.Threading;

public class CameraStreamProvider6 : CameraStreamBase, IPtzControllerFactory
{
	private VideoStreamDecoder frameFactoryMain;
	private VideoStreamDecoder frameFactoryAdditional;
	private AudioFrameDispatcher frameFactoryAudio;
	private readonly VideoCodec2 mediaParameters = new RawVideoCodec();
	private readonly CodecBase renderAudioBuffer = new G726Codec(32000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);

	/// <summary>
	/// Template for the header that each video decoder receives before any camera data; only clones
	/// of it are patched by FillFrame with the sizes the camera reports, so the template itself
	/// never changes.
	/// </summary>
	private readonly byte[] responseBuffer = new byte[]
		{
			//stub header
			0x00, 0x00, 0x01, 0xB0, 
			0x01, 0x00, 0x00, 0x01, 
			0xB5, 0x89, 0x13, 0x00, 
			0x00, 0x01, 0x01, 0x00, 
			0x00, 0x01, 0x20, 0x00, 
			0x84, 0x40, 0x07, 0xA9, 
			0x40, 0x22, 0xD0, 0xA2			
		};

	/// <summary>
	/// Set when more than one sub-stream is configured; it gates the extra decoder, the routing of
	/// Extra chunks and the second audio push.
	/// </summary>
	private readonly bool useAdditional;

	private MideDorConnection camConnection;

	public CameraStreamProvider6(ConnectionParameters conParams, SubStreamParameters[] subParams)
		: base(conParams, subParams)
	{
		if (subParams.Length > 1)
			this.useAdditional = true;
	}
	protected override bool OpenStream(CancellationToken token)
	{
		base.SetServerAndPort(80);

		// Ports come from the external port storage keyed by the default port constants; a stored
		// value of 0 makes MideDorConnection keep its own defaults.
		this.camConnection = new MideDorConnection(this.ipAddress, this.conParams.ExternalNetworkPortStorage[MideDorConnection.ControlPort].PortValue,
				this.conParams.ExternalNetworkPortStorage[MideDorConnection.StreamPort].PortValue, conParams.IsIpv6Enabled);

		// Returns false if control connect, data connect or authentication fails; the frame sizes
		// read in PlaybackLoop are only set by a successful Connect.
		return this.camConnection.Connect();
	}
	protected override void ClearSources()
	{
		// Nulling the field after disconnecting makes a second call do nothing.
		if (this.camConnection != null)
		{
			this.camConnection.Disconnect();

			this.camConnection = null;
		}
	}
	protected override void PlaybackLoop(CancellationToken token)
	{
		// The decoders must exist before any chunk is submitted, including the header below,
		// because HandleCompleteData uses them directly.
		this.frameFactoryMain = new VideoStreamDecoder(memoryManager);
		this.frameFactoryMain.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(this.CreateFrameMain);

		if (this.useAdditional)
		{
			this.frameFactoryAdditional = new VideoStreamDecoder(memoryManager);
			this.frameFactoryAdditional.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(this.CreateFrameAdditional);
		}

		this.frameFactoryAudio = new AudioFrameDispatcher(memoryManager);
		this.frameFactoryAudio.FrameReceived += new Action<RawSoundFrame>(this.CreateFrameAudio);

		byte[] clonedBuffAudio = (byte[])this.responseBuffer.Clone();

		// The main decoder gets the header patched with the primary sizes before any camera data.
		FillFrame(clonedBuffAudio, this.camConnection.PrimaryStreamId, this.camConnection.PrimaryStreamFlags);

		this.HandleCompleteData(new Basic.Data.ByteDataChunk(clonedBuffAudio), Gardalor.StreamTypes.Main);

		if (this.useAdditional)
		{
			// The same copy is reused for the extra stream: FillFrame rewrites all four patched
			// bytes, and the main header has already been submitted.
			FillFrame(clonedBuffAudio, this.camConnection.SecondaryStreamId, this.camConnection.SecondaryStreamFlags);

			this.HandleCompleteData(new Basic.Data.ByteDataChunk(clonedBuffAudio), Gardalor.StreamTypes.Extra);
		}

		// Blocks on the data stream until it closes or the token is cancelled.
		this.camConnection.Painter(this.HandleCompleteData,
									this.OnSoundChunk,
									this.conParams.IsSoundOn,
									token);
	}
	protected void OnSoundChunk(Basic.Data.ByteDataChunk buff)
	{
		if (buff == null || buff.Length == 0)
			return;

		this.frameFactoryAudio.PushPayload(buff, this.renderAudioBuffer);

	}
	private void HandleCompleteData(Basic.Data.ByteDataChunk buff, Gardalor.StreamTypes stream)
	{
		if (buff == null || buff.Length == 0)
			return;

		// Extra chunks are dropped when no extra sub-stream is configured, and any other stream
		// type is ignored.
		if (stream == Gardalor.StreamTypes.Main)
		{
			this.frameFactoryMain.Submit(buff, true, this.mediaParameters);
		}
		else if (this.useAdditional && stream == Gardalor.StreamTypes.Extra)
		{
			this.frameFactoryAdditional.Submit(buff, true, this.mediaParameters);
		}
	}
	private void FillFrame(byte[] clonedbuffAudio, int width, int height)
	{

		// Packs both values with fixed bits into one word, then swaps the bytes so it is stored
		// big-endian on a little-endian machine at offsets 23 to 26 of the 28-byte copy; e.g.
		// width 2 and height 1 give 0xA800A001, written as A8 00 A0 01.
		uint value = (uint)(height | 0x00002000 | (width << 14) | 0xA8000000);
		var parts = BitConverter.GetBytes(value);

		byte temp = parts[0];
		parts[0] = parts[3];
		parts[3] = temp;

		temp = parts[1];
		parts[1] = parts[2];
		parts[2] = temp;

		for (int i = 0; i < parts.Length; i++)
			clonedbuffAudio[23 + i] = parts[i];
	}
	public IPtzController CreatePtzController()
	{
		// The delegate reads camConnection on each call, so the controller needs an open
		// connection whenever it writes.
		return new StreamPtzController(this.GetDataStream);

	}
	private void CreateFrameMain(Gardalor.Frames.Video.RawVideoFrame frame)
	{
		this.PushFrame(Gardalor.IpDevices.ChannelStreamTypes.Primary, frame);
	}
	private void CreateFrameAdditional(Gardalor.Frames.Video.RawVideoFrame frame)
	{
		this.PushFrame(Gardalor.IpDevices.ChannelStreamTypes.ExtraStream, frame);
	}
	private void CreateFrameAudio(RawSoundFrame frame)
	{
		// Each decoded audio frame goes to the primary companion stream and, when an extra
		// sub-stream is configured, to ExtraArchiveStream as well.
		this.PushSecondaryFrame(Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary, frame);

		if (this.useAdditional)
		{
			this.PushSecondaryFrame(Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream, frame);
		}
	}
	private Stream GetDataStream()
	{
		return this.camConnection.ControlStreamOut;
	}
}
