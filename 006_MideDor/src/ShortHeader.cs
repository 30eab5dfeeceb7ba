/// <summary>
/// The header of a VDG motion packet (channel 6, ucDataType.Motion), made of the packet's payload (buffer, offset,
/// length): Flags holds the camera's motion zones 1 to 3 in bits 0 to 2 (MotionDetector2.ApplyMotionMask). Which byte
/// holds them no file says: the plainest, the payload's first byte, is taken.
/// </summary>
public class ShortHeader
{
    public readonly byte Flags;

    public ShortHeader(byte[] buffer, int offset, int length)
    {
        if (length > 0)
            Flags = buffer[offset];
    }
}
