/// <summary>
/// Message record whose type defaults to the video sample entry unless a type is given.
/// </summary>
public class VersionedBox : MessageBase
{
   // Constructors
   public VersionedBox(uint size, BoxStream stream, BoxParser parser) : this(size, Mp4BoxTypes.VideoSampleEntryType, stream, parser)
   {
      // Empty
   }
   public VersionedBox(uint size, uint type, BoxStream stream, BoxParser parser) : base(size, type, stream, parser)
   {
      // Empty
   }
}
