using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// RtspAudioStream.cs asks it the camera's sound before the stream opens. The camera's audio codec and its rate
/// (HeaderData, the rate the built G.711 codecs take). No file gives how the camera tells them, so the plainest its use
/// implies: G.711 u-law at 8000 Hz, the sound the AxyCam types register (G711UOutputSoundCodec).
/// </summary>
public class AudioDecoderFactory
{
    public enum OmnyAudioCodec
    {
        G711U,
        G711A,
        IMA,
    }

    public class AudioInfo
    {
        public OmnyAudioCodec Codec;
        public int HeaderData;
    }

    public AudioDecoderFactory(ConnectionParameters conParams)
    {
    }

    public AudioInfo Get()
    {
        return new AudioInfo { Codec = OmnyAudioCodec.G711U, HeaderData = 8000 };
    }

    /// <summary>
    /// Plugin.3.cs asks it the sound the IP-P0xx.x camera takes. The output codec of the codec and rate
    /// Get tells.
    /// </summary>
    public OutputSoundCodec DetectOutputSoundCodec()
    {
        AudioInfo info = Get();
        switch (info.Codec)
        {
            case OmnyAudioCodec.G711A:
                return new G711AOutputSoundCodec(info.HeaderData, 0);
            case OmnyAudioCodec.IMA:
                return new IMAOutputSoundCodec(info.HeaderData, Gardalor.Frames.Sound.GBitOrder.BigEndian, 0);
            default:
                return new G711UOutputSoundCodec(info.HeaderData, 0);
        }
    }
}
