/*
 * Reads a 32-bit value and 16-bit flags from a stream header.
 */
using Gardalor;

internal interface IStreamHeaderReader
{
    uint ReadUInt32();

    ushort ReadUInt16Flags(IByteSource nChannel);
}
