/// <summary>
/// Queries whether a stream supports a given size, hardware decoding, interlacing, rotation and
/// audio.
/// </summary>
public interface IStreamCapabilities
{
    bool SupportsSize(Gardalor.Int32Size size);
    bool SupportsHardwareDecoding();
    bool SupportsInterlacing();
    bool SupportsRotation();
    bool SupportsAudio();
}
