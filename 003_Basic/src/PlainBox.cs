/// <summary>
/// Fixes the type to DRM init and lets VersionedBox parse the body.
/// </summary>
public class PlainBox : VersionedBox
{
   public PlainBox(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.DrmInitType, stream, parser)
   {
      // Empty
   }
}
