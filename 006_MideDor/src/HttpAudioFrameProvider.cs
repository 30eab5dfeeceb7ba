/*
 * Streams raw PCM audio from /audio.cgi over HTTP. The constructor derives host and port from the
 * connection address and builds ContentBase. Connect posts an audio-control request, opens the
 * base connection and discards a 44-byte prefix, and Disconnect posts the opposite setting before
 * closing. ReceiveFrames then refills the one _buffer with 256 bytes at a time until cancellation.
 * Each fill becomes a 16 kHz, 16-bit mono frame that is both published and raised through
 * OnFrameReceived.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

internal class HttpAudioFrameProvider : _CnzqM0lx47PG18drEvilE2mHEmB
{
    private const string AudioMuteFormat = "AudioMute={0}";
    private const int BufferSize = 256;
    private const int SampleRate = 16000;
    private const int BitsPerSample = 16;
    private const int Channels = 1;
    /// <summary>
    /// One array holds the 44-byte prefix and then every chunk; 256 bytes is 128 samples, or 8 ms
    /// of audio at 16000 Hz.
    /// </summary>
    private readonly byte[] _buffer = new byte[BufferSize];

    public HttpAudioFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host,
            conParams.Address);
        port =
            int.Parse(
                NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/audio.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}", host, port,
            Path2);
    }

    protected override bool Connect(CancellationToken cts)
    {
        SetAudioMute(true);
        if (!base.Connect(cts))
            return false;

        StreamHelper.ReadExactly(ResponseStream, _buffer, 0, 44);

        return true;
    }

    protected override void Disconnect()
    {
        SetAudioMute(false);
        base.Disconnect();
    }

    private void SetAudioMute(bool isMute)
    {
        var query = new CgiWebClient();
        // An isMute of true sends AudioMute=0, and false sends AudioMute=1.
        var request = string.Format(AudioMuteFormat, (isMute ? 0 : 1));
        HttpRequestExecutor.ExecutePostRequest(query, ConParams, "/audiocontrol.cgi", request);
    }

    protected override void ReceiveFrames(CancellationToken cts)
    {
        while (!cts.IsCancellationRequested)
        {
            StreamHelper.ReadExactly(ResponseStream,
                _buffer, 0, _buffer.Length);
            if (_buffer == null || _buffer.Length == 0)
                throw new Exception("HTTP_TDP_FrameReceiver. Парсер возвратил пустой массив.");

            PublishChunk(_buffer);
        }
    }

    private void PublishChunk(byte[] chunk)
    {
        var releasable = ReferencedBytesFactory.CreateReferencedBytesFrom(chunk);
        var pcm = new RawPCMFrame(releasable, SampleRate, BitsPerSample,
            Channels, GBitOrder.MostSignificantFirst);
        FrameProviderBase3.PublishRawFrame(pcm);
        OnFrameReceived(pcm);
    }
}
