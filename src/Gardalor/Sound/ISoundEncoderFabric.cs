using Gardalor.IpDevices.OutputSoundCodecs;

namespace Gardalor.Sound
{
    /// <summary>
    /// Makes the encoder for the sound a camera's loudspeaker takes, by the camera's output sound codec settings.
    /// </summary>
    public interface ISoundEncoderFabric
    {
        SoundEncoder CreateFrom(OutputSoundCodec codec);
    }
}
