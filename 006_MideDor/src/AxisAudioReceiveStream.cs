using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;
// The names of its framework are aliases of the built classes doing that work (README): the HTTP connection base
// (InitiateConnection/CreateDataSource/RunReceiveLoop/ GetAudioReceivePath =
// OpenStream/CreateRtpParser/PlaybackLoop/GetMediaPath, AudioChannel.GetStream() = the response stream), the ACTi-form
// packet reader and header channel (as EnotevoRawCamDevCon.cs), the AAC codec, the raw chunk reader, and the 4-byte AAC
// frame header of the same family's RtspPrimariesProcessing/PayloadFrameHeader.cs.
using AlarmProviderBase = ConnectionProviderBase;
using ActiPacketReader = CustomStreamParser;
using HeaderChannel = SingleParser;
using AacSoundFormat = AacCodec;
using AudioChunkReader = LegacySimpleLoader;
using InterleavedFrameHeader = MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing.PayloadFrameHeader;

public class AxisAudioReceiveStream : AlarmProviderBase
{
    protected AudioCodec audioHeader;
    private SoundFrameSource _soundSource;

    public AxisAudioReceiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        var streamingSource = new AxisStreamingSource(conParams, subParams);
        // The codec is determined at connect time, and RunReceiveLoop later uses it to choose
        // between the framing paths.
        audioHeader = streamingSource.CreateAudioCodec();
        return base.OpenStream(token);
    }

    protected override TransportPattern CreateRtpParser()
    {
        return new ActiPacketReader(streamClient.ResponseStream, null);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // The sound source must exist and be subscribed before either receive path starts, because
        // both ValueReceived overloads write into it.
        _soundSource = new SoundFrameSource(memoryManager);
        _soundSource.FrameReceived += PushSecondaryFrame;

        // AAC audio arrives in interleaved frames, and the header channel splits it using
        // InterleavedFrameHeader. The channel's Start is handed the token, and this method returns
        // right after calling it. Other codecs are read chunk by chunk in the loop below until
        // cancellation.
        if (audioHeader is AacSoundFormat)
        {
            var channel = frameAssembler.CreateParser<HeaderChannel>(frameSource);
            channel.PacketHandler += ValueReceived;
            channel.ProcessPackets<InterleavedFrameHeader>(token);
            return;
        }

        var reader = new AudioChunkReader(streamClient.ResponseStream);
        while (!token.IsCancellationRequested)
        {
            var data = reader.ReadChunk();
            ValueReceived(data);
        }
    }

    private void ValueReceived(CustomHeaderBase header, ByteDataChunk data)
    {
        _soundSource.PushPayload(data, audioHeader);
    }

    private void ValueReceived(ByteDataChunk byteData)
    {
        _soundSource.PushPayload(byteData, audioHeader);
    }

    protected override string GetMediaPath()
    {
        return "/axis-cgi/audio/receive.cgi?httptype=singlepart";
    }
}
