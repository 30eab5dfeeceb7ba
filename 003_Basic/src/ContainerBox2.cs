/*
 * Holds a counted list of child boxes after a full-box header, built either from given boxes or by
 * parsing a stream, and writes the count followed by each child in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ContainerBox2 : FullBox
{
   private List<Mp4Box> children;
   /// <summary>
   /// Size starts at 12 for the full-box header, gains 4 for the entry count and then each child's
   /// size; two children of 20 and 30 bytes give 66.
   /// </summary>
   public ContainerBox2(Mp4Box[] boxes) : base(12u, Mp4BoxTypes.DataReferenceType)
   {
      Size += 4u;
      Children = new List<Mp4Box>(boxes.Length);
      for(uint i = 0u; i < boxes.Length; i++)
      {
         Children.Add(boxes[i]);
         Size += boxes[i].Size;
      }
   }
   public ContainerBox2(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.DataReferenceType, 0u, stream)
   {
      uint count = stream.ReadUInt32();
      Children = new List<Mp4Box>();
      uint remaining = count;
      long available = size - 12u - 4u;//base size + entry count
      while(remaining-- > 0u)
      {
         Mp4Box box = null;
         while((box = parser.ParseBox(stream, ref available)) != null)
         {
            Children.Add(box);
         }
      }
   }
   public override void WriteContent(BoxStream stream)
   {
      stream.WriteUInt32((uint)Children.Count);
      foreach(Mp4Box box in Children)
      {
         box.Write(stream);
      }
   }
   public List<Mp4Box> Children
   {
      get
      {
         return children;
      }
      private set
      {
         children = value;
      }
   }
}
