/// <summary>
/// Holds MP4 timing values and two box types. TimingRecord is a plain record of timing fields.
/// UintBox is a box carrying a single 32-bit value. TrackHeaderBox is a full box that is either
/// parsed from a BoxStream or built from arguments, and then written back through WriteContent. Its
/// reading and writing use the same field order. The Version value picks 32-bit or 64-bit widths
/// for the two times and the duration.
/// </summary>
public class TimingRecord
{
   #region Constructors

   public TimingRecord()
   {
   }

   public TimingRecord(ulong time, ulong origin, uint scale, uint span, uint rate)
   {
      Time = time;
      Origin = origin;
      Scale = scale;
      Span = span;
      Rate = rate;
   }
   #endregion
   #region Properties

   public ulong Origin { get; set; }

   public uint Rate { get; set; }

   public ulong Time { get; set; }

   public uint Scale { get; set; }

   public uint Span { get; set; }
   #endregion
}

public class UintBox : Mp4Box
{
   #region Constructors
   /// <summary>
   /// A size of 12 is the standard 8-byte box header (size and type) plus the 4-byte payload.
   /// </summary>
   public UintBox(uint data) : base(12, Mp4BoxTypes.RtpTimestampType)
   {
      Payload = data;
   }

    /// <summary>
    /// Reads exactly one uint whatever size is passed; the size goes to the base unchanged.
    /// </summary>
    public UintBox(uint size, BoxStream stream) : base(size, Mp4BoxTypes.RtpTimestampType)
    {
        Payload = stream.ReadUInt32();
    }

   public override void WriteBody(BoxStream stream)
   {
       stream.WriteUInt32(Payload);
   }

   public uint Payload { get; private set; }

   #endregion
}

 
public class TrackHeaderBox : FullBox
{
   public uint[] Matrix;
   public byte[] ReservedBytes;
   public const int FlagAll = 7;
   public const int FlagEnabled = 1;
   public const int FlagInMovie = 2;
   public const int FlagInPreview = 4;

   #region Constructors
   /// <summary>
   /// Fields are read in the same order WriteContent writes them, so the two must be changed
   /// together to keep round trips byte-exact.
   /// </summary>
   public TrackHeaderBox(uint size, BoxStream b) : base(size, Mp4BoxTypes.TrackHeaderType, 0, b)
   {
      ReservedBytes = new byte[8];
      Matrix = new uint[9];

        // In version 0 these five fields take 20 bytes (five 4-byte values); otherwise they take
        // 32 bytes (three 8-byte and two 4-byte values).
        if (Version == 0)
        {
            CreationTime = b.ReadUInt32();
            ModificationTime = b.ReadUInt32();
            TrackId = b.ReadUInt32();
            Reserved = b.ReadUInt32();
            Duration = b.ReadUInt32();
        }
        else
        {
            CreationTime = b.ReadUInt64() ;
            ModificationTime = b.ReadUInt64();
            TrackId = b.ReadUInt32();
            Reserved = b.ReadUInt32();
            Duration = b.ReadUInt64();
        }

      b.ReadBytes(ReservedBytes, ReservedBytes.Length);

      Layer = b.ReadUInt16();
      AlternateGroup = b.ReadUInt16();

      Volume = b.ReadUInt16();
      ReservedWord = b.ReadUInt16();

      for (int i = 0; i < 9; i++)
      {
         Matrix[i] = b.ReadUInt32();
      }

      Width = b.ReadUInt32();
      Height = b.ReadUInt32();
   }

   /// <summary>
   /// The size of 104 matches the 64-bit layout: 8 header, 4 version and flags, 32 times and ids, 8
   /// reserved bytes, 8 for four ushorts, 36 matrix, 8 width and height.
   /// </summary>
   public TrackHeaderBox(System.DateTime creationTime, System.DateTime modificationTime, uint trackId, 
      ulong duration, ushort volume, uint width, uint height) : base(104, Mp4BoxTypes.TrackHeaderType, 0, 1, 0)
   {
      ReservedBytes = new byte[8];
      Matrix = new uint[9];
      CreationTime = ByteConverter.DateTimeToMp4Time(creationTime);
      ModificationTime = ByteConverter.DateTimeToMp4Time(modificationTime);
      TrackId = trackId;
      Reserved = 0;
      Duration = duration;
      Layer = 0;
      AlternateGroup = 0;
      Volume = volume;
      ReservedWord = 0;
      Width = width;
      Height = height;

      // FlagAll is FlagEnabled | FlagInMovie | FlagInPreview (1 + 2 + 4), so the track
      // is enabled, used in the movie and used in preview.
      Flags = FlagAll;
      // The identity transform: 0x00010000 is 1.0 in 16.16 fixed point, and the last entry
      // 0x40000000 is 1.0 in the 2.30 format the MP4 standard uses for that column.
      Matrix[0] = 0x00010000;
      Matrix[1] = 0;
      Matrix[2] = 0;
      Matrix[3] = 0;
      Matrix[4] = 0x00010000;
      Matrix[5] = 0;
      Matrix[6] = 0;
      Matrix[7] = 0;
      Matrix[8] = 0x40000000;

      ReservedBytes[0] = 0;
      ReservedBytes[1] = 0;
   }

   public override void WriteContent(BoxStream br)
   {
      if (Version == 0)
      {
         // Casting to uint keeps only the low 32 bits, so times or durations above uint.MaxValue
         // are cut short when Version is 0.
         br.WriteUInt32((uint)CreationTime);
         br.WriteUInt32((uint)ModificationTime);
         br.WriteUInt32(TrackId);
         br.WriteUInt32(Reserved);
         br.WriteUInt32((uint)Duration);
      }
      else
      {
         br.WriteUInt64(CreationTime);
         br.WriteUInt64(ModificationTime);
         br.WriteUInt32(TrackId);
         br.WriteUInt32(Reserved);
         br.WriteUInt64(Duration);
      }
      br.WriteBytes(ReservedBytes, ReservedBytes.Length);

      br.WriteUInt16(Layer);
      br.WriteUInt16(AlternateGroup);
      br.WriteUInt16(Volume);
      br.WriteUInt16(ReservedWord);

      for (int i = 0; i < 9; i++)
      {
         br.WriteUInt32(Matrix[i]);
      }

      br.WriteUInt32(Width);
      br.WriteUInt32(Height);
   }
    #endregion
   #region Properties

   public ushort AlternateGroup { get; set; }

   public ulong CreationTime { get; set; }

   public ulong Duration { get; set; }

   public uint Height { get; set; }

   public ushort Layer { get; set; }

   public ulong ModificationTime { get; set; }

   public uint Reserved { get; set; }

   public ushort ReservedWord { get; set; }

   public uint TrackId { get; set; }

   public ushort Volume { get; set; }

   public uint Width { get; set; }
   #endregion
}
