using System.Dynamic;

public class UnsupportedBox : Mp4Box
{
   // Constructors

   public UnsupportedBox(uint size, uint type, ulong offset) : base(size, type, offset)
   {
      // Empty
   }

   /// <summary>
   /// Free space has no fields: only the header is written, and the container pads the rest of
   /// Size with zeros.
   /// </summary>
   public override void WriteBody(BoxStream stream)
   {
   }
}
