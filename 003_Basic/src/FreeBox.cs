/// <summary>
/// Descriptor container typed as data information: empty with size 8, or parsed from a stream.
/// </summary>
public class FreeBox : DescriptorContainer
{
   public FreeBox() : base(8u, Mp4BoxTypes.DataInformationType)
   {
      // Empty
   }
   public FreeBox(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.DataInformationType, 0u, stream, parser)
   {
      // Empty
   }
}
