/// <summary>
/// Reads one descriptor after the full-box header and keeps it only if it is an ES descriptor;
/// otherwise EsDescriptor is null and writing emits no body.
/// </summary>
public class EsdsBox : FullBox
{
   EsDescriptor esDescriptor;
   public EsdsBox(uint size, BoxStream stream) : base(size, Mp4BoxTypes.ElementaryStreamType, 0u, stream)
   {
      BaseDescriptor descriptor = new DescriptorReader().ReadDescriptor(stream);
      EsDescriptor = descriptor as EsDescriptor;
   }
   public override void WriteContent(BoxStream stream)
   {
      if(EsDescriptor != null)
      {
         EsDescriptor.Write(stream);
      }
   }
   public EsDescriptor EsDescriptor
   {
      get
      {
         return esDescriptor;
      }
      private set
      {
         esDescriptor = value;
      }
   }
}
