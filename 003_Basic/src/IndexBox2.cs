/*
 * Parses a full box holding an entry count followed by fixed-layout entries whose field widths
 * depend on the box version. Each entry becomes an IndexEntry with 64-bit fields, so both layouts
 * share one type.
 */
using System;
using System.Collections.Generic;

public class IndexBox2 : FullBox
{
   private List<IndexEntry> entries;
   public IndexBox2(uint size, BoxStream stream) : base(size, Mp4BoxTypes.EditListType, 0u, stream)
   {
      // A count of zero leaves Entries empty.
      uint count = stream.ReadUInt32();
      Entries = new List<IndexEntry>();
      for(uint i = 0u; i < count; i++)
      {
         short priority;
         // Version 0 entries take 12 bytes: a 32-bit time, a signed 32-bit media time, a 16-bit
         // priority and 16 bits read and discarded; other versions widen both times to 64 bits,
         // giving 20 bytes.
         if(Version == 0u)
         {
            uint time = stream.ReadUInt32();
            int mediaTime = stream.ReadInt32();
            priority = stream.ReadInt16();
            stream.ReadInt16();
            Entries.Add(new IndexEntry(time, mediaTime, priority));
         }
         else
         {
            ulong longTime = stream.ReadUInt64();
            Int64 longMediaTime = stream.ReadInt64();
            priority = stream.ReadInt16();
            stream.ReadInt16();
            Entries.Add(new IndexEntry(longTime, longMediaTime, priority));
         }
      }
   }
   public List<IndexEntry> Entries
   {
      get
      {
         return entries;
      }
      private set
      {
         entries = value;
      }
   }
   public int EntryCount
   {
      get
      {
         return Entries.Count;
      }
   }
}
public class IndexEntry
{
   private Int16 priority;
   private Int64 mediaTime;
   private UInt64 time;
   public IndexEntry(UInt64 time, Int64 mediaTime, Int16 priority)
   {
      Time = time;
      MediaTime = mediaTime;
      Priority = priority;
   }
   public Int16 Priority
   {
      get
      {
         return priority;
      }
      set
      {
         priority = value;
      }
   }
   public Int64 MediaTime
   {
      get
      {
         return mediaTime;
      }
      set
      {
         mediaTime = value;
      }
   }
   public UInt64 Time
   {
      get
      {
         return time;
      }
      set
      {
         time = value;
      }
   }
}
