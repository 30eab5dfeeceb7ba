/// <summary>
/// MxPEG video: each block of the stream is one whole frame (<see cref="MxPegFrameFactory"/>).
/// </summary>
public class MxPegVideoCodec : VideoCodec2
{
}
