/*
 * A disposable reader of 32-bit and 16-bit flag values from a byte source, and of byte blocks by
 * channel number.
 */
using System;
using Gardalor;

internal interface IBytesReader : IDisposable
{
    uint ReadUInt32Flags(IByteSource nChannel);
    ushort ReadUInt16Flags(IByteSource nChannel);
    ReferencedEnumerable<IReferencedBytes> EnumerateBytes(int nChannel);
}
