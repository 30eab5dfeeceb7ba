/// <summary>
/// Descriptor container typed as an edit box: empty with size 8, or parsed from a stream.
/// </summary>
public class PaddingBox : DescriptorContainer
{
   public PaddingBox() : base(8u, Mp4BoxTypes.EditType)
   {
      // Empty
   }
   public PaddingBox(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.EditType, 0u, stream, parser)
   {
      // Empty
   }
}
