/*
 * Reads and writes a track extends box. Its body is five 32-bit values: track id, then the default
 * sample description index, duration, size and flags. One constructor reads them from a stream and
 * the other takes them as arguments. Write emits them in the same order the reading constructor
 * consumes them.
 */
using Basic.Parsing.ContentLevel;

public class TrackExtendsBox : Box
{
    uint _u32TrackId;
    uint _u32DefaultSampleDescriptionIndex;
    uint _u32DefaultSampleDuration;
    uint _u32DefaultSampleSize;
    uint _u32DefaultSampleFlags;

    public TrackExtendsBox
    (
        uint u32ChildLength,
        BoxStream oReadStream
    )
        : base
        (
            u32ChildLength,
            BoxType.TrackExtendsBox,
            0,
            oReadStream
        )
    {            
        // This read order must match Write's order, or a round trip would shuffle the defaults.
        _u32TrackId = oReadStream.ReadUInt32();
        _u32DefaultSampleDescriptionIndex = oReadStream.ReadUInt32();
        _u32DefaultSampleDuration = oReadStream.ReadUInt32();
        _u32DefaultSampleSize = oReadStream.ReadUInt32();
        _u32DefaultSampleFlags = oReadStream.ReadUInt32();
    }

    /// <summary>
    /// Builds a box from values. Size 32 is 12 header bytes plus five 4-byte fields.
    /// </summary>
    public TrackExtendsBox
    (
        uint u32TrackId,
        uint u32DefaultSampleDescriptionIndex,
        uint u32DefaultSampleDuration,
        uint u32DefaultSampleSize,
        uint u32DefaultSampleFlags
    )
        : base
        (
            32,
            BoxType.TrackExtendsBox
        )
    {
        _u32TrackId = u32TrackId;
        _u32DefaultSampleDescriptionIndex = u32DefaultSampleDescriptionIndex;
        _u32DefaultSampleDuration = u32DefaultSampleDuration;
        _u32DefaultSampleSize = u32DefaultSampleSize;
        _u32DefaultSampleFlags = u32DefaultSampleFlags;
    }

    /// <summary>
    /// Emits only the five fields, 20 bytes in all.
    /// </summary>
    public override void Write(BoxStream oWriteStream)
    {
        oWriteStream.WriteUInt32(_u32TrackId);
        oWriteStream.WriteUInt32(_u32DefaultSampleDescriptionIndex);
        oWriteStream.WriteUInt32(_u32DefaultSampleDuration);
        oWriteStream.WriteUInt32(_u32DefaultSampleSize);
        oWriteStream.WriteUInt32(_u32DefaultSampleFlags);
    }

    public uint TrackId
    {
        get { return _u32TrackId; }
        private set { _u32TrackId = value; }
    }

    public uint DefaultSampleDescriptionIndex
    {
        get { return _u32DefaultSampleDescriptionIndex; }
        private set { _u32DefaultSampleDescriptionIndex = value; }
    }

    public uint DefaultSampleDuration
    {
        get { return _u32DefaultSampleDuration; }
        private set { _u32DefaultSampleDuration = value; }
    }

    public uint DefaultSampleSize
    {
        get { return _u32DefaultSampleSize; }
        private set { _u32DefaultSampleSize = value; }
    }

    public uint DefaultSampleFlags
    {
        get { return _u32DefaultSampleFlags; }
        private set { _u32DefaultSampleFlags = value; }
    }
}
