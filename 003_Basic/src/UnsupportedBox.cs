using System.Dynamic;

public class UnsupportedBox : Mp4Box
{
   // Constructors

   public UnsupportedBox(uint size, uint type, ulong offset) : base(size, type, offset)
   {
      // Empty
   }
}
