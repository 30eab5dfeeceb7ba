/*
 * Three port constants: PortA is 1424, PortB 1420, PortC 1440.
 */
using Gardalor.Frames;

public class ProtocolConstants
{
    public const int PortA = 256 + 1024 + 144;
    public const int PortB = PortA - 4;
    public const int PortC = PortA + 16;
}
