/*
 * Holds a stream's type, audio codec and two preset byte arrays, all publicly mutable.
 */
using MideDor.DevCon.GarvoLix.Video;

public class StreamDescriptor
{
  public GarvoLixStreamType StreamType;

  public AudioCodecType AudioCodec;

  public byte[] InitialBytes = new byte[] { 1, 2 };

  public byte[] ScratchBuffer = new byte[1];

  public StreamDescriptor()
  {
  }
}
