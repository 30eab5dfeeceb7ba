/*
 * Streams outgoing sound to a device's ISAPI two-way audio channel. OpenStream sets port 80,
 * enables the channel and opens an OutputSoundClient on the channel's audioData URL.
 * ProcessSoundFrame writes each frame's undecoded bytes to that client. ClearSources disables the
 * channel and disposes the client, so OpenStream must succeed before frames are processed.
 */
using Gardalor.Frames.Sound;
using System.Threading;

internal class VeldedorAudioSubStream : AudioStreamBase
{
    private const string ProtocolVersion = "VELDEDOR-HTTP/1.0";

    private OutputSoundClient _outputSoundClient;
    private readonly IsapiTwoWayAudioChannel _twoWayAudioChannel;

    public VeldedorAudioSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        _twoWayAudioChannel = new IsapiTwoWayAudioChannel(conParams);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        base.SetServerAndPort(80);
        // The channel is enabled before the client is created, and the ChannelId read below may
        // trigger its one-time lookup.
        _twoWayAudioChannel.SetAudioEnabled(true);
        var apiUrl = $"{_twoWayAudioChannel.AudioChannelsPath}/{_twoWayAudioChannel.ChannelId}/audioData";

        return OutputSoundClient.TryCreateOutputSoundClient(conParams, apiUrl, ProtocolVersion, tcpClientFactory, b, out _outputSoundClient);
    }

    protected override void ClearSources()
    {
        _twoWayAudioChannel.SetAudioEnabled(false);
        // The ?. skips disposal when no client was assigned.
        _outputSoundClient?.Dispose();
    }

    protected override void ProcessSoundFrame(RawSoundFrame b)
    {
        _outputSoundClient.WriteFrame(b.UndecodedRefData);
    }
}
