/*
 * Plays one channel of a multi-channel recorder. The constructor maps the connection's channel
 * number to a zero-based index. OpenStream gets the shared device for the address and stream type,
 * opens that channel and keeps the channel's network stream. CreateRtpParser parses that stream.
 * PlaybackLoop builds the frame assembler and decoders, then starts reading headers and chunks.
 * OnChunkReceived sends assembled video to the decoder and audio to the sound dispatcher, and
 * ClearSources closes the channel.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;
using System.Net.Sockets;
using Basic;
using Basic.Data;
using Basic.Device.MultiChanneling;
using Basic.Parsing;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.Aebell.Models.BL_DVR_410_4D;

public class DvrCameraStream : CameraStreamBase
{
    private VideoStreamDecoder videoSource;
    private AudioFrameDispatcher soundSource;
    private NalUnitValidator nalValidator;
    private FrameAssembler2 frameAssembler;
    /// <summary>
    /// The key for device lookup: the address together with the sub-stream type.
    /// </summary>
    private readonly ConnectionInfo connectionInfo;
    private NetworkStream networkStream;
    private readonly int channelIndex;
    private CodecBase audioCodec;
    protected ChannelDevice device;

    public DvrCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // ChannelNum is one-based in the connection parameters, while the device indexes channels
        // from zero, so channel 1 maps to index 0; a value of 0 also selects the first channel.
        this.channelIndex = Math.Max(0, this.conParams.ChannelNum - 1);
        this.connectionInfo = new ConnectionInfo(conParams.Address, subParams.StreamType);
    }

    /// <summary>
    /// Returns false when no channel opens or when it is not a ChannelSession. The device field
    /// stays set in both cases, so ClearSources still closes the channel index.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // The device is kept in a field so ClearSources can close the same channel it opened.
        this.device = ResolveDevice(this.connectionInfo);
        var channel = device.OpenChannel(this.channelIndex, this.conParams, this.subParams, (ArchiveSubStreamParameters)null);
        if (channel == null) return false;

        var client = channel as ChannelSession;
        if (client == null) return false;

        this.networkStream = client.Stream;
        return true;
    }

    /// <summary>
    /// Virtual, so a subclass can supply the device from somewhere other than
    /// MultiChannelDeviceManager.
    /// </summary>
    protected virtual ChannelDevice ResolveDevice(ConnectionInfo info)
    {
        return MultiChannelDeviceManager<DvrDevice>.GetDevice(info);
    }

    protected override void ClearSources()
    {
        // ClearSources can run after a failed or skipped OpenStream, so a null device is skipped, and
        // clearing it stops a second call from closing the channel twice.
        if (this.device != null)
        {
            this.device.CloseChannel(this.channelIndex);
            this.device = null;
        }
    }

    /// <summary>
    /// All handlers are built and subscribed before StartReceiving, so the first chunks find the
    /// assembler and decoders ready. Delegate.Combine adds OnChunkReceived after any handler
    /// already set on the channel instead of replacing it.
    /// </summary>
    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        this.frameAssembler = new FrameAssembler2(30720);
        // Validation of NAL units is off unless the extra parameter "usenalunitvalidation" turns
        // it on.
        var flag = this.GetExtraParameter("usenalunitvalidation", false);
        this.nalValidator = new NalUnitValidator(flag);
        this.videoSource = new VideoStreamDecoder(this.memoryManager);
        this.videoSource.FrameReceived += new Action<RawVideoFrame>(this.OnVideoFrame);
        this.audioCodec = new G711ACodec();
        this.soundSource = new AudioFrameDispatcher(this.memoryManager);
        this.soundSource.FrameReceived += new Action<RawSoundFrame>(this.OnSoundFrame);
        var client = ServiceLocator.Get<HeaderChannel>(this.Transport);
        client.SetChunkHandler((ChunkHandler)Delegate.Combine(client.GetChunkHandler(), new ChunkHandler(this.OnChunkReceived)));
        StartReceiving(client, token);
    }

    /// <summary>
    /// Reads networkStream, which OpenStream sets, so it works only after a successful OpenStream.
    /// </summary>
    protected override ParserParameters CreateRtpParser()
    {
        var vb = new ParseStateFlag();
        vb.SetHeaderSync(true);
        return new CustomStreamParser(networkStream, vb);
    }

    protected virtual void StartReceiving(HeaderChannel channel, System.Threading.CancellationToken token)
    {
        channel.StartReading<CryptoHeaderBase>(token);
    }
    /// <summary>
    /// A null chunk marks a break in the stream and flushes decoded video. Chunks with another
    /// header type, or other payload types, are dropped.
    /// </summary>
    private void OnChunkReceived(CustomHeaderBase header, ByteDataChunk chunk)
    {
        if (chunk == null)
        {
            videoSource.Flush();
            return;
        }
        var dataChunk = frameAssembler.ProcessPacket(chunk, header);
        if (dataChunk != null)
        {
            // Eight bytes are removed from the assembled chunk's length before the search, so they
            // never reach either decoder.
            dataChunk.Length -= 8;
            var aebellPackHeader = header as CryptoHeaderBase;
            if (aebellPackHeader != null)
            {
                Aebell_BL_DVR_PayloadType bl_DVR_PayloadType = aebellPackHeader.PayloadType;
                if (bl_DVR_PayloadType == Aebell_BL_DVR_PayloadType.IFrame || bl_DVR_PayloadType == Aebell_BL_DVR_PayloadType.PFrame)
                {
                    // A video chunk without a start code is dropped. When one is found, the chunk
                    // starts there, so bytes before it are skipped.
                    var num = ByteSearch.IndexOf2(dataChunk, ByteBufferReaderBaseSecondary.StartCode);
                    if (num != -1)
                    {
                        dataChunk.BeginOffset = num;
                        videoSource.PushChunk(dataChunk, true, nalValidator);
                        return;
                    }
                }
                else if (this.conParams.IsSoundOn && bl_DVR_PayloadType == Aebell_BL_DVR_PayloadType.Audio)
                {
                    // Audio goes on only while sound is on for the connection, decoded with the
                    // G.711 A-law codec set in PlaybackLoop.
                    this.soundSource.PushChunk(dataChunk, this.audioCodec);
                }
            }
        }
    }
}
