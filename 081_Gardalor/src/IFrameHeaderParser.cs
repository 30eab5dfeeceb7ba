/// <summary>
/// Reads a track's frame flags and sequence number from frame headers.
/// </summary>
internal interface IFrameHeaderParser
{
  uint ReadFrameFlags(MediaTrack track);

  ushort GetSequenceNumber(MediaTrack track);
}
