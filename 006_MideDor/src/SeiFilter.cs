/*
 * A FrameAssembler3 that rejects SEI units from the H.264 data before frames are assembled.
 */
using Gardalor;

/// <summary>
/// Сборщик кадров, отбрасывающий SEI-блоки потока.
/// </summary>
internal class SeiFilter : FrameAssembler3
{
    public SeiFilter(IBytesMemoryManager memoryManager) : base(memoryManager)
    {
    }

    protected override bool PreprocessH264Data(byte[] buffer, int offset, int length)
    {
        // The low five bits of the byte at offset are the H.264 NAL unit type, and type 6 is SEI;
        // returning false drops that unit.
        if ((buffer[offset] & 0x1F) == 6)
        {
            return false;
        }
        return true;
    }
}
