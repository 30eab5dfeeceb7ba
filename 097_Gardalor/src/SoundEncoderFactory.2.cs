/*
 * Maps an output sound codec description to a matching encoder by trying each known codec type in
 * turn with an as-cast and passing that codec's settings to the encoder's constructor. The first
 * type that matches wins, so the order matters only if one codec class derives from another.
 * G711U, G711A and IMA encoders take no channel count, and IMA takes no sample rate.
 */
using Gardalor;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Sound;

public class SoundEncoderFactory : ISoundEncoderFabric
{
    public SoundEncoder CreateFrom(OutputSoundCodec codec)
    {
        G711UOutputSoundCodec g711U = codec as G711UOutputSoundCodec;
        if (g711U != null) {
            return new G711UEncoder(g711U.SamplesRate, g711U.DesiredCompressedPortionSize);
        }

        var g711A = codec as G711AOutputSoundCodec;
        if (g711A != null) {
            return new G711AEncoder(g711A.SamplesRate, g711A.DesiredCompressedPortionSize);
        }

        var g726 = codec as G726OutputSoundCodec;
        if (g726 != null) {
            return new G726Encoder(g726.Bitrate, g726.BitOrder, g726.SamplesRate, g726.DesiredCompressedPortionSize);
        }

        var pcm = codec as PCMOutputSoundCodec;
        if (pcm != null) {
            return new PCMEncoder(pcm.SamplesRate, pcm.BitsPerSample, pcm.Channels, pcm.DesiredCompressedPortionSize);
        }

        var aac = codec as AACOutputSoundCodec;
        if (aac != null) {
            return new AACEncoder(aac.Bitrate, aac.SamplesRate, aac.Channels, aac.DesiredCompressedPortionSize);
        }

        var ima = codec as IMAOutputSoundCodec;
        if (ima != null) {
            return new IMAEncoder(ima.BitOrder, ima.DesiredCompressedPortionSize);
        }

        // A null codec also ends here, because every as-cast of null gives null.
        throw new GardalorException("Неизвестный кодек для передачи звука");
    }
}
