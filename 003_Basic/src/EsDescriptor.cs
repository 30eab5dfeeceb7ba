/*
 * Parses and writes an elementary stream descriptor: a stream id, one byte packing three flag bits
 * above a five-bit level, optional fields each present only when its flag is set, then nested
 * descriptors read until the payload ends. Writing follows the same order, so a field read under a
 * flag is written only under that flag. DecoderConfig picks the first child with the
 * decoder-config tag, or null if there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Basic.Parsing.ContentLevel.Mp4Parser;

public class EsDescriptor : BaseDescriptor
{
   // Constants
   public const int OcrStreamFlag = 1;
   public const int StreamDependencyFlag = 4;
   public const int UrlFlag = 2;
   // Members
   ushort dependsOnEsId;
   ushort esId;
   UInt32 flags;
   UInt16 ocrStreamId;
   byte level;
   List<BaseDescriptor> children;
   String url;
   // Constructors
   public EsDescriptor(BoxStream stream, uint headerSize, uint payloadSize) : base(Mp4DescriptorTag.ES, headerSize, payloadSize)
   {
      long start = stream.Position;
      EsId = stream.ReadUInt16();
      byte bits = stream.ReadUInt8();
      // For a byte 0xA3, Flags becomes 5 (stream dependency and OCR stream) and Level becomes 3.
      Flags = (uint)((bits >> 5) & 0x07);
      Level = (byte)(bits & 0x1F);
      if((Flags & StreamDependencyFlag) != 0u)
      {
         DependsOnEsId = stream.ReadUInt16();
      }
      else
      {
         DependsOnEsId = 0;
      }

      if((Flags & UrlFlag) != 0u)
      {
         // A length of zero reads no bytes and leaves Url null.
         byte length = stream.ReadUInt8();
         if(length != 0u)
         {
            byte[] buffer = new byte[length + 1];
            stream.ReadBytes(buffer, length);
            buffer[length] = 0;
            Url = System.Text.Encoding.UTF8.GetString(buffer, 0, length);
         }
      }
      if((Flags & OcrStreamFlag) != 0u)
      {
         OcrStreamId = stream.ReadUInt16();
      }
      else
      {
         OcrStreamId = 0;
      }

      long childStart = stream.Position;
      Children = new List<BaseDescriptor>();
      BaseDescriptor child;
      DescriptorReader reader = new DescriptorReader();
      // Children see only what is left of the payload: with a payload of 30 and five bytes already
      // read (id, flag byte, dependency id), the child stream is bounded to 25 bytes.
      LimitedStream childStream = new LimitedStream(stream, childStart, payloadSize - (uint)(childStart - start));
      while((child = reader.ReadDescriptor(childStream)) != null)
      {
         Children.Add(child);
      }
   }
   public override void WriteContent(BoxStream stream)
   {
      stream.WriteUInt16(EsId);
      // Shifts Flags back into the top three bits and ORs in the level, reversing the split done
      // when reading.
      byte bits = (byte)(Level | (byte)(Flags << 5));
      stream.WriteUInt8(bits);
      if((Flags & StreamDependencyFlag) != 0u)
      {
         stream.WriteUInt16(DependsOnEsId);
      }
      if((Flags & UrlFlag) != 0u)
      {
         byte[] urlBytes = System.Text.Encoding.UTF8.GetBytes(Url);
         stream.WriteUInt8((byte)urlBytes.Length);
         stream.WriteBytes(urlBytes, urlBytes.Length);
      }
      if((Flags & OcrStreamFlag) != 0u)
      {
         stream.WriteUInt16(OcrStreamId);
      }
      foreach(BaseDescriptor child in Children)
      {
         child.Write(stream);
      }
   }
   public DecoderConfigDescriptor DecoderConfig
   {
      get
      {
         return (DecoderConfigDescriptor)Children.FirstOrDefault((d) => d.Tag == Mp4DescriptorTag.DECODER_CONFIG);
      }
   }
   public ushort DependsOnEsId
   {
      get
      {
         return dependsOnEsId;
      }
      private set
      {
         dependsOnEsId = value;
      }
   }
   public ushort EsId
   {
      get
      {
         return esId;
      }
      private set
      {
         esId = value;
      }
   }
   public uint Flags
   {
      get
      {
         return flags;
      }
      private set
      {
         flags = value;
      }
   }
   public ushort OcrStreamId
   {
      get
      {
         return ocrStreamId;
      }
      private set
      {
         ocrStreamId = value;
      }
   }
   public byte Level
   {
      get
      {
         return level;
      }
      private set
      {
         level = value;
      }
   }
   public List<BaseDescriptor> Children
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
   public String Url
   {
      get
      {
         return url;
      }
      private set
      {
         url = value;
      }
   }
}
