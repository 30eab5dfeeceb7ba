/// <summary>
/// Holds an AVC decoder configuration record as a box. The record carries the profile, the level,
/// the NAL length field size and the lists of sequence and picture parameter sets. The box can be
/// built empty, from explicit values, or by parsing a stream. WriteBody writes the fields back in
/// the same order the parsing constructor reads them. The value-based constructor grows the
/// inherited Size as it adds sets, so Size matches the bytes Write emits; the parsing constructor
/// also keeps the undecoded bytes in RawData.
/// </summary>
public class AvcConfigBox : Mp4Box 
{
    public const byte ProfileBaseline =  0x42,
                      ProfileExtended =  0x58,
                      ProfileHigh =  0x64,
                      ProfileHigh10 =  0x6E,
                      ProfileHigh422 =  0x7A,
                      ProfileHigh444 =  0x90,
                      ProfileMain =  0x4D;

    private byte levelIndication;
    private byte profileCompatibility;
    private byte profileIndication;
    private byte configurationVersion;
    private byte nalLengthSize;
    /// <summary>
    /// Each entry holds one picture parameter set's bytes, which WriteBody writes after a two-byte
    /// length prefix.
    /// </summary>
    private System.Collections.Generic.List<byte[]> pictureParameterSets;
    /// <summary>
    /// Only the parsing constructor fills this; the other constructors leave it null.
    /// </summary>
    private byte[] rawData;
    private System.Collections.Generic.List<byte[]> sequenceParameterSets;
    /// <summary>
    /// The base size of 15 is the 8-byte short header plus the seven fixed body bytes WriteBody
    /// emits: version, profile, compatibility, level, the length byte and the two set counts. That
    /// equals the size of an empty box; a NalLengthSize of 0 is written as a one-byte length, as
    /// WriteBody shows.
    /// </summary>
    public AvcConfigBox()
        : base(0xf, Mp4BoxTypes.AvcConfigType) 
    {
        this.ConfigurationVersion = 1;
        this.ProfileIndication = 0;
        this.ProfileCompatibility = 0;
        this.LevelIndication = 0;
        this.NalLengthSize = 0;
        this.SequenceParameterSets = new System.Collections.Generic.List<byte[]>();
        this.PictureParameterSets = new System.Collections.Generic.List<byte[]>();
    }

    /// <summary>
    /// Copies size bytes into RawData, then rewinds and decodes the same bytes field by field, so
    /// the stream is left just after the last picture parameter set, not necessarily after size
    /// bytes.
    /// </summary>
    public AvcConfigBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.AvcConfigType) 
    {
        // The check stops a declared size from allocating more than MaxBufferSize (1 MiB) before
        // any of the data is read.
        if (size > MaxBufferSize)
        {
            throw new System.IO.InvalidDataException("AVC configuration box size " + size + " exceeds the maximum buffer size of " + MaxBufferSize + " bytes.");
        }

        long start = stream.Position;
        this.RawData = new byte[size];
        stream.ReadBytes(this.RawData, this.RawData.Length);
        // Seeking back makes the field reads below cover the same bytes just copied into RawData.
        stream.Seek(start);
        this.ConfigurationVersion = stream.ReadUInt8();
        this.ProfileIndication = stream.ReadUInt8();
        this.ProfileCompatibility = stream.ReadUInt8();
        this.LevelIndication = stream.ReadUInt8();
        byte lengthByte = stream.ReadUInt8();
        // Only the low two bits carry the length field size minus one, so the result is 1 to 4; a
        // byte of 0xFF gives 4.
        this.NalLengthSize = (byte)(1 + (lengthByte & 3));
        // The low five bits hold the count, so at most 31 sequence parameter sets are read; a byte
        // of 0xE1 yields 1.
        byte spsCount = (byte)(stream.ReadUInt8() & 0x1f);
        this.SequenceParameterSets = new System.Collections.Generic.List<byte[]>(spsCount);

        for (uint i = 0; i < spsCount; i++) 
        {
            // Each set is preceded by a 16-bit length, so one set holds at most 65535 bytes.
            byte[] sps = new byte[stream.ReadUInt16()];
            stream.ReadBytes(sps, sps.Length);
            this.SequenceParameterSets.Add(sps);
        }

        // Unlike the sequence count, the picture count uses the whole byte, 0 to 255.
        byte ppsCount = stream.ReadUInt8();
        this.PictureParameterSets = new System.Collections.Generic.List<byte[]>();

        for (uint i = 0; i < ppsCount; i++) 
        {
            byte[] pps = new byte[stream.ReadUInt16()];
            stream.ReadBytes(pps, pps.Length);
            this.PictureParameterSets.Add(pps);
        }
    }

    /// <summary>
    /// Copies the entries into new lists, though the byte arrays themselves stay shared with the
    /// caller. For each set it adds two length bytes plus the data length to Size; one 10-byte SPS
    /// and one 4-byte PPS give 15 + 12 + 6 = 33.
    /// </summary>
    public AvcConfigBox(byte configurationVersion, byte profileIndication, byte profileCompatibility, byte levelIndication, byte nalLengthSize, System.Collections.Generic.List<byte[]> sequenceParameterSets, System.Collections.Generic.List<byte[]> pictureParameterSets)
        : base(0xf, Mp4BoxTypes.AvcConfigType) 
    {
        this.ConfigurationVersion = configurationVersion;
        this.ProfileIndication = profileIndication;
        this.ProfileCompatibility = profileCompatibility;
        this.LevelIndication = levelIndication;
        this.NalLengthSize = nalLengthSize;
        this.SequenceParameterSets = new System.Collections.Generic.List<byte[]>();

        int x = 0;

        for (; x < sequenceParameterSets.Count; x++) 
        {
            this.SequenceParameterSets.Add(sequenceParameterSets[x]);
            this.Size = this.Size + (uint)(2 + sequenceParameterSets[x].Length);
        }

        this.PictureParameterSets = new System.Collections.Generic.List<byte[]>();

        x = 0;

        for (; x < pictureParameterSets.Count; x++) 
        {
            this.PictureParameterSets.Add(pictureParameterSets[x]);
            this.Size = this.Size + (uint)(2 + pictureParameterSets[x].Length);
        }
    }

    /// <summary>
    /// Writes the body in the layout the parsing constructor reads. Size is not recomputed here, so
    /// it depends on the constructor having kept Size in step with the lists.
    /// </summary>
    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt8(this.ConfigurationVersion);
        stream.WriteUInt8(this.ProfileIndication);
        stream.WriteUInt8(this.ProfileCompatibility);
        stream.WriteUInt8(this.LevelIndication);
        // The upper six bits are written as ones. The low two bits get NalLengthSize minus one
        // only when it is 1 to 4; otherwise they stay zero.
        byte lengthByte = 0xfc;
        if (this.NalLengthSize >= 1 && this.NalLengthSize <= 4) {
            lengthByte |= (byte)(this.NalLengthSize - 1);
        }
        stream.WriteUInt8(lengthByte);
        // Keeps the property equal to what was written, so an out-of-range value such as 0 becomes
        // 1.
        this.NalLengthSize = (byte)(1 + (lengthByte & 3));
        // The count shares its byte with three high bits set by 0xE0, leaving five bits for the
        // count; with 2 sets the byte is 0xE2.
        byte spsCount = (byte)(this.SequenceParameterSets.Count & 0x1f);
        stream.WriteUInt8((byte)(0xe0 | spsCount));

        for (int i = 0; i < spsCount; i++)
        {
            ushort length = (ushort)this.SequenceParameterSets[i].Length;
            stream.WriteUInt16(length);
            stream.WriteBytes(this.SequenceParameterSets[i], length);
        }

        // Both loops run to the counts that were written, so the entries that follow agree with
        // the count bytes.
        byte ppsCount = (byte)this.PictureParameterSets.Count;
        stream.WriteUInt8(ppsCount);

        for (int i = 0; i < ppsCount; i++)
        {
            ushort length = (ushort)this.PictureParameterSets[i].Length;
            stream.WriteUInt16(length);
            stream.WriteBytes(this.PictureParameterSets[i], length);
        }
    }

    public byte LevelIndication
{
        get 
        {
            return this.levelIndication;
        }

        private set 
        {
            this.levelIndication = value;
        }
    }

    public byte ProfileCompatibility
{
        get 
        {
            return this.profileCompatibility;
        }

        private set 
        {
            this.profileCompatibility = value;
        }
    }

    public byte ProfileIndication
{
        get 
        {
            return this.profileIndication;
        }

        private set 
        {
            this.profileIndication = value;
        }
    }

    public byte ConfigurationVersion
{
        get 
        {
            return this.configurationVersion;
        }

        private set 
        {
            this.configurationVersion = value;
        }
    }

    public byte NalLengthSize
{
        get 
        {
            return this.nalLengthSize;
        }

        private set 
        {
            this.nalLengthSize = value;
        }
    }

    public System.Collections.Generic.List<byte[]> PictureParameterSets
{
        get 
        {
            return this.pictureParameterSets;
        }

        private set 
        {
            this.pictureParameterSets = value;
        }
    }

    public byte[] RawData
{
        get 
        {
            return this.rawData;
        }

        private set 
        {
            this.rawData = value;
        }
    }

    public System.Collections.Generic.List<byte[]> SequenceParameterSets
{
        get 
        {
            return this.sequenceParameterSets;
        }

        private set 
        {
            this.sequenceParameterSets = value;
        }
    }
}
