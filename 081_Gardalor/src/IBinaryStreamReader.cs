/*
 * Reads frame flags, sequence numbers and runs of bytes from a binary stream, and can be disposed.
 */
using System;
using Gardalor;

internal interface IBinaryStreamReader : IDisposable
{
  uint ReadFrameFlagsFromStream(MediaTrack track);

  ushort GetSequenceNumber(MediaTrack track);

  ReferencedEnumerable<IReferencedBytes> ReadBytes(int count);
}
