/// <summary>
/// Fixes the type to the DRM sample entry; ExtendedBox parses the body.
/// </summary>
public class DrmSampleEntryBox : ExtendedBox
{
   // Constructors
   public DrmSampleEntryBox(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.DrmSampleEntryType, stream, parser)
   {
      // Empty
   }
}
