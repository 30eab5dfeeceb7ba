/*
 * Defines MP4 box classes that are either read from a BoxStream or built from values and later
 * written back. Thin container subclasses only pass a fixed default size and a type constant to
 * DescriptorContainer, while full boxes read their own fields in the reading constructor right
 * after the base constructor runs. Each WriteFields writes the same fields in the same order and
 * widths as the reading constructor reads them, so the two must change together. Mp4Movie ties a
 * root container to its MovieHeaderBox and wraps each TrackBox child in an Mp4Track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Parsing.ContentLevel.Mp4Parser;

public class MediaHeaderBox2 : FullBox
{
    public ulong CreationTime               //UInt32 or UInt64
    {
        get;
        private set;
    }

    public ulong Duration             //UInt32 or UInt64
    {
        get;
        private set;
    }
    public string Language
    {
        get;
        private set;
    }
    public ulong ModificationTime
    {
        get;
        private set;
    }
    public ushort PreDefined
    {
        get;
        private set;
    }
    public uint Timescale
    {
        get;
        private set;
    }

    /// <summary>
    /// The layout depends on Version: version 0 reads the three time values as 32 bits and version
    /// 1 reads them as 64 bits, while Timescale is 32 bits in both.
    /// </summary>
    public MediaHeaderBox2(uint a, BoxStream b) : base(a, Mp4BoxTypes.MediaHeaderType, 0, b)
    {
        if (Version == 0)
        {
            CreationTime = b.ReadUInt32();
            ModificationTime = b.ReadUInt32();
            Timescale = b.ReadUInt32();
            Duration = b.ReadUInt32();
        }
        else
        {
            CreationTime = b.ReadUInt64();
            ModificationTime = b.ReadUInt64();
            Timescale = b.ReadUInt32();
            Duration = b.ReadUInt64();
        }
        // Two bytes hold one padding bit followed by three 5-bit codes, and adding 0x60 to each
        // code gives a lowercase letter. For example, the bytes 0x15 0xC7 give codes 5, 14 and 7,
        // which decode to "eng".
        byte[] data = new byte[2];
        b.Read(data, 2);
        byte b1, b2, b3;
        b1 = (byte)((data[0] >> 2) & 0x1F);
        b2 = (byte)(((data[0] & 0x3) << 3) | ((data[1] >> 5) & 0x07));
        b3 = (byte)(data[1] & 0x1F);
        // When any code is zero, the value becomes three backticks, which is also what three zero
        // codes would decode to.
        if (b1 != 0 && b2 != 0 && b3 != 0)
        {
            Language = new string(new[] { (char)(b1 + 0x60), (char)(b2 + 0x60), (char)(b3 + 0x60) });
        }
        else
        {
            Language = "```"; //means "undefined";
        }
    }
    /// <summary>
    /// The size of 44 is 12 bytes of box and full-box header, plus 8+8+4+8 bytes for the 64-bit
    /// time layout, plus 2 bytes of language and 2 trailing zero bytes. Substring throws if the
    /// language has fewer than three characters, and only the first three are kept.
    /// </summary>
    public MediaHeaderBox2(DateTime creationTime, DateTime modificationTime, uint timeScale, ulong duraton, string language)
        : base(44, Mp4BoxTypes.MediaHeaderType, 0, 1, 0)
    {
        // Both timestamps go through ByteConverter.DateTimeToUInt64 and are stored as 64-bit
        // values.
        CreationTime = ByteConverter.DateTimeToUInt64(creationTime);
        ModificationTime = ByteConverter.DateTimeToUInt64(modificationTime);
        Timescale = timeScale;
        Duration = duraton;
        Language = language.Substring(0, 3);
    }
    public override void WriteFields(BoxStream fileStream)
    {
        if (Version == 0)
        {
            // For version 0 the casts keep only the low 32 bits, so larger stored values are cut
            // down silently.
            fileStream.WriteUInt32((uint)CreationTime);   //it must be 32 bit, 
            fileStream.WriteUInt32((uint)ModificationTime);   //it must be 32 bit
            fileStream.WriteUInt32(Timescale);
            fileStream.WriteUInt32((uint)Duration);
        }
        else
        {
            fileStream.WriteUInt64(CreationTime);
            fileStream.WriteUInt64(ModificationTime);
            fileStream.WriteUInt32(Timescale);
            fileStream.WriteUInt64(Duration);
        }
        // This reverses the decoding: each letter minus 0x60 is packed into 5 bits. For "eng",
        // codes 5, 14 and 7 give (5<<2)|(14>>3)=0x15, and (14<<5)|7 as a byte gives 0xC7.
        byte b1 = (byte)(Language[0] - 0x60);
        byte b2 = (byte)(Language[1] - 0x60);
        byte b3 = (byte)(Language[2] - 0x60);
        fileStream.WriteByte((byte)((b1 << 2) | (b2>>3)));
        fileStream.WriteByte((byte)((b2 << 5) | b3));
        // A zero 16-bit value follows the language. The PreDefined property is not used here.
        fileStream.WriteUInt16(0);
    }        
}
public class UserDataBox : DescriptorContainer
{
    public UserDataBox()
        : base(8, Mp4BoxTypes.MediaType)
    { }
    /// <summary>
    /// Everything after the header is handed to the container base together with the parent parser.
    /// </summary>
    public UserDataBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MediaType, 0, reader, parent)
    { }
}
public class ChunkOffset64Box2 : FullBox
{
    public ulong Offset
    {
        get;
        private set;
    }
    /// <summary>
    /// The constructor argument is stored directly as Offset.
    /// </summary>
    public ChunkOffset64Box2(uint timeScale)
        : base(16, Mp4BoxTypes.MovieExtendsHeaderType)
    {
        Offset = timeScale;
    }
    public ChunkOffset64Box2(uint boxSize, BoxStream reader)
        : base(boxSize, Mp4BoxTypes.MovieExtendsHeaderType, 0, reader)
    {
        // Version 1 reads a 64-bit value and any other version reads 32 bits. WriteFields makes
        // the same choice, so a round trip keeps the stored width.
        if (Version == 1)
            Offset = reader.ReadUInt64();
        else
            Offset = reader.ReadUInt32();
    }
    public override void WriteFields(BoxStream fileStream)
    {
        if (Version == 1)
            fileStream.WriteUInt64(Offset);
        else
            fileStream.WriteUInt32((uint)Offset);
    }
}
public class SampleEntryBox : DescriptorContainer
{
    public SampleEntryBox()
        : base(12, Mp4BoxTypes.MetaType)
    { }
    public SampleEntryBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MetaType, 0, reader, parent)
    { }
    /// <summary>
    /// The header is 12 bytes, plus 8 more when Size is 1, because in ISO base media files a size
    /// of 1 means a 64-bit size follows the type.
    /// </summary>
    public override int HeaderSize
    {
        get
        {
            return 12 + ((Size == 1) ? 8 : 0);
        }
    }
}
public class BaseMediaDecodeTimeBox : FullBox
{
    public BaseMediaDecodeTimeBox(uint _nextTrackID)
        : base(16, Mp4BoxTypes.MovieFragmentHeaderType)
    {
        BaseMediaDecodeTime = _nextTrackID;
    }
    /// <summary>
    /// Exactly one 32-bit value is read, whatever the Version is.
    /// </summary>
    public BaseMediaDecodeTimeBox(uint boxSize, BoxStream reader)
        : base(boxSize, Mp4BoxTypes.MovieFragmentHeaderType, 0, reader)
    {
        BaseMediaDecodeTime = reader.ReadUInt32();
    }

    public override void WriteFields(BoxStream fileStream)
    {
        fileStream.WriteUInt32(BaseMediaDecodeTime);
    }

    public uint BaseMediaDecodeTime
    {
        get;
        private set;
    }
}
public class TrackReferenceBox : DescriptorContainer
{
    public TrackReferenceBox()
        : base(8, Mp4BoxTypes.MovieFragmentRandomAccessType)
    { }
    public TrackReferenceBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MovieFragmentRandomAccessType, 0, reader, parent)
    { }
}
public class FragmentSequenceBox : FullBox
{
    public uint SequenceNumber
    {
        get;
        private set;
    }
    /// <summary>
    /// The extra base arguments 0, 0 and 1 are passed through unchanged, and the argument becomes
    /// SequenceNumber.
    /// </summary>
    public FragmentSequenceBox(uint trackID)
        : base(16, Mp4BoxTypes.MovieFragmentRandomAccessOffsetType, 0, 0, 1)
    {
        SequenceNumber = trackID;
    }

    public FragmentSequenceBox(uint boxSize, BoxStream reader)
        : base(boxSize, Mp4BoxTypes.MovieFragmentRandomAccessOffsetType, 0, reader)
    {
        SequenceNumber = reader.ReadUInt32();
    }
    public override void WriteFields(BoxStream fileStream)
    {
        fileStream.WriteUInt32(SequenceNumber);
    }
}
public class EditListBox : DescriptorContainer
{
    public EditListBox()
        : base(8, Mp4BoxTypes.MediaInformationType)
    { }
    public EditListBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MediaInformationType, 0, reader, parent)
    { }
}
public class DataReferenceBox : DescriptorContainer
{
    public DataReferenceBox()
        : base(8, Mp4BoxTypes.MovieFragmentType)
    { }
    public DataReferenceBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MovieFragmentType, 0, reader, parent)
    { }
}
public class ContainerBox : DescriptorContainer
{
    public ContainerBox()
        : base(8, Mp4BoxTypes.MovieType)
    { }
    public ContainerBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MovieType, 0, reader, parent)
    { }
    /// <summary>
    /// Returns a new list of the children that are TrackBox instances, in child order. The list is
    /// empty when there are none.
    /// </summary>
    public List<TrackBox> GetChildBoxes()
    {
        return Children.Where(b => b is TrackBox).Cast<TrackBox>().ToList();
    }
}
public class Mp4Movie
{
    /// <summary>
    /// Passes the header Duration, TrackId (which returns the header Timescale) and 1000 to
    /// ByteConverter.ScaleTime, then truncates the result to uint. The value is 0 when there is no
    /// header.
    /// </summary>
    public uint DurationMs
    {
        get
        {
            if (TrackHeader != null)
                return (uint)ByteConverter.ScaleTime(TrackHeader.Duration, TrackId, 1000u);
            return 0;
        }
    }
    public ContainerBox RootBox
    {
        get;
        private set;
    }

    public MovieHeaderBox TrackHeader
    {
        get;
        private set;
    }

    public uint TrackId
    {
        get
        {
            if (TrackHeader != null)
                return TrackHeader.Timescale;
            return 0;
        }
    }

    public List<Mp4Track> Tracks
    {
        get;
        private set;
    }
    /// <summary>
    /// Chains to the timescale constructor with a timescale of 0.
    /// </summary>
    public Mp4Movie()
        : this(0)
    {
    }
    /// <summary>
    /// Builds a new root with a header stamped with the current time for both timestamps and a zero
    /// duration. The header is added as the first child so that later lookups by tag can find it.
    /// </summary>
    public Mp4Movie(uint timeScale)
    {
        RootBox = new ContainerBox();
        TrackHeader = new MovieHeaderBox(DateTime.Now, DateTime.Now, timeScale, 0, 65536, 256);
        RootBox.AddChild(TrackHeader);
        Tracks = new List<Mp4Track>();
    }

    /// <summary>
    /// When moov is null, RootBox, TrackHeader and Tracks are all left null. Callers that use
    /// Tracks must allow for that.
    /// </summary>
    public Mp4Movie(ContainerBox moov, BoxStream file)
    {
        if (moov != null)
        {
            RootBox = moov;
            TrackHeader = moov.FindChildByTag<MovieHeaderBox>(Mp4BoxTypes.MovieHeaderType);

            // The movie timescale falls back to 0 when moov has no header, and every track
            // receives the same value.
            uint timescale = TrackHeader != null ? TrackHeader.Timescale : 0;

            Tracks = new List<Mp4Track>();
            foreach (var trackBox in moov.GetChildBoxes())
            {
                Mp4Track track = new Mp4Track(trackBox, file, timescale);
                Tracks.Add(track);
            }
        }
    }
}
public class EncryptedAudioSampleEntry : AudioSampleEntry
{
    public EncryptedAudioSampleEntry(uint size, BoxStream reader, BoxParser parent)
        : base(size, Mp4BoxTypes.Mp4AudioSampleEntryType, reader, parent)
    {
    }
}

public class VisualSampleEntry : VisualSampleEntryBase
{
    public VisualSampleEntry(uint size, BoxStream reader, BoxParser parent)
        : base(size, Mp4BoxTypes.Mp4SystemSampleEntryType, reader, parent)
    {
    }
}

public class EncryptedVisualSampleEntry : ProtectedSampleEntry
{
    public EncryptedVisualSampleEntry(uint size, BoxStream fileStream, BoxParser parent)
        : base(size, Mp4BoxTypes.Mp4VideoSampleEntryType, fileStream, parent)
    {
    }
}

public class AudioSampleEntry : ExtendedRecord
{
    public AudioSampleEntry(uint size, uint type, BoxStream reader, BoxParser parent)
        : base(size, type, reader, parent)
    {
        // Looks for esds as a direct child first. Only when it is missing and Kind is positive
        // does it look for the path wave/esds.
        EsdsBox = this.FindChildByTag<EsdsBox>(Mp4BoxTypes.ElementaryStreamType);    //try to get esds as child box
        if (EsdsBox == null && Kind>0)
            EsdsBox = this.FindByPath<EsdsBox>("wave/esds");   //try to get esds as child box in wave
    }
    public EsdsBox EsdsBox
    {
        get;
        private set;
    }
    /// <summary>
    /// The result is 0 when esds, its descriptor or its decoder config is missing, when the object
    /// type is not MPEG-4 audio, or when the specific info is empty.
    /// </summary>
    public Mp4Mpeg4AudioObjectType AudioObjectType
    {
        get
        {
            var descriptor = EsdsBox != null ? EsdsBox.EsDescriptor : null;
            if (descriptor != null && descriptor.DecoderConfig != null && descriptor.DecoderConfig.ObjectType == Mp4ObjectTypeIndication.MPEG4_AUDIO)
            {
                var specificInfo = descriptor.DecoderConfig.DecoderSpecificInfo;
                if (specificInfo != null && specificInfo.Info != null && specificInfo.Info.Length >= 1)
                {
                    // The top 5 bits of the first info byte give the object type. For example,
                    // 0x12 >> 3 = 2.
                    byte first5bits = (byte)((byte)(specificInfo.Info[0]) >> 3);
                    // The value 31 is an escape code: the real type is 32 plus the next 6 bits,
                    // taken from the low 3 bits of the first byte and the top 3 bits of the
                    // second. For example, the bytes 0xF8 0x20 give 32 + ((0<<3)|1) = 33.
                    if (first5bits == 31)
                    {
                        // Without the second byte the escaped type cannot be read, so 0 is
                        // returned.
                        if (specificInfo.Info.Length < 2)
                            return 0;
                        first5bits = (byte)(32 + ((((specificInfo.Info[0] & 0x07) << 3) | (byte)((specificInfo.Info[1] & 0xE0) >> 5))));
                    }
                    return (Mp4Mpeg4AudioObjectType)first5bits;
                }
            }
            return 0;
        }
    }
}

public class VisualSampleEntryBase : SampleEntryBase
{
    public VisualSampleEntryBase(uint boxSize, uint type, BoxStream reader, BoxParser parent)
        : base(boxSize, type, reader, parent)
    {
    }
}

public class ProtectedSampleEntry : MessageBase
{
    public ProtectedSampleEntry(uint boxSize, uint type, BoxStream reader, BoxParser parent)
        : base(boxSize, type, reader, parent)
    {
    }
}

public class FreeSpaceBox : DescriptorContainer
{
    public FreeSpaceBox()
        : base(8, Mp4BoxTypes.MovieExtendsType)
    { }
    /// <summary>
    /// Like the other thin containers, the size and stream are passed on with a fixed type constant
    /// and a 0 argument.
    /// </summary>
    public FreeSpaceBox(uint boxSize, BoxStream reader, BoxParser parent)
        : base(boxSize, Mp4BoxTypes.MovieExtendsType, 0, reader, parent)
    { }
}
