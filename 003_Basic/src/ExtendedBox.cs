/// <summary>
/// Sample-entry record whose type defaults to the audio sample entry unless a type is given.
/// </summary>
public class ExtendedBox : ExtendedRecord
{
   // Constructors
   public ExtendedBox(uint size, BoxStream stream, BoxParser parser) : this(size, Mp4BoxTypes.AudioSampleEntryType, stream, parser)
   {
      // Empty
   }
   public ExtendedBox(uint size, uint type, BoxStream stream, BoxParser parser) : base(size, type, stream, parser)
   {
      // Empty
   }
}
