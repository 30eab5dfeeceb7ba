/*
 * Pulls an RTSP stream on port 554, using path /1 for the main stream and /2 for any other. When
 * sound is enabled, OpenStream reads the audio parameters first. The first audio packet then
 * installs the matching codec on the RTP parser before the base class handles it.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class RtspAudioStream : RtspFrameProvider
{
    private AudioDecoderFactory.AudioInfo audioParams;
    /// <summary>
    /// Set after the first audio packet, so each instance chooses its codec only once.
    /// </summary>
    private bool _isAudioDeclarated;

    public RtspAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        // Any stream type other than Main, such as an extra stream, maps to /2.
        if (this.subParams.StreamType != Gardalor.StreamTypes.Main)
        {
            return @"/2";
        }

        return @"/1";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        if (conParams.IsSoundOn)
        {
            // Read before the base OpenStream, so the parameters are ready before any audio packet
            // arrives.
            audioParams = new AudioDecoderFactory(conParams).Get();
        }

        return base.OpenStream(cancellationToken);
    }

    protected override void OnAudioData(ByteDataChunk dataPacket1, bool dataPacket2, double dataPacket3)
    {
        if (conParams.IsSoundOn && !_isAudioDeclarated)
        {
            // A codec outside these three cases leaves the parser's codec unchanged, and the flag
            // is still set, so it is not checked again.
            switch (audioParams.Codec)
            {
                case AudioDecoderFactory.OmnyAudioCodec.G711U:
                    rtpParser.RtpParser.AudioCodec = new G711UCodec(audioParams.HeaderData);
                    break;
                case AudioDecoderFactory.OmnyAudioCodec.G711A:
                    rtpParser.RtpParser.AudioCodec = new G711ACodec(audioParams.HeaderData);
                    break;
                case AudioDecoderFactory.OmnyAudioCodec.IMA:
                    rtpParser.RtpParser.AudioCodec = new ImaAdpcmFormat(
                        audioParams.HeaderData, GBitOrder.BigEndian, 16, 1);
                    break;
            }

            _isAudioDeclarated = true;
        }

        base.OnAudioData(dataPacket1, dataPacket2, dataPacket3);
    }
}
