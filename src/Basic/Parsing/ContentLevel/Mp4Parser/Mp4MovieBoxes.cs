using System;
using System.Collections.Generic;
using System.Text;
using Basic.Parsing.ContentLevel.Mp4Parser;

// The remaining ISO/IEC 14496-12 boxes BoxParser builds, under the names it gives them ('hdlr' as
// HandlerBox: a global ListBox would hide the WPF/WinForms ListBox).

/// <summary>
/// Track ('trak'): a container of the track's boxes.
/// </summary>
public class TrackBox : DescriptorContainer
{
    public TrackBox(uint size, BoxStream stream, BoxParser parser)
        : base(size, Mp4BoxTypes.TrackType, 0, stream, parser)
    {
    }
}

/// <summary>
/// Sample table ('stbl'): a container of the sample table boxes.
/// </summary>
public class ParentedCueBox : DescriptorContainer
{
    public ParentedCueBox(uint size, BoxStream stream, BoxParser parser)
        : base(size, Mp4BoxTypes.SampleTableType, 0, stream, parser)
    {
    }
}

/// <summary>
/// Track fragment ('traf'): a container of the fragment's boxes.
/// </summary>
public class ParentedSequenceBox : DescriptorContainer
{
    public ParentedSequenceBox(uint size, BoxStream stream, BoxParser parser)
        : base(size, Mp4BoxTypes.TrackFragmentType, 0, stream, parser)
    {
    }
}

/// <summary>
/// Media data ('mdat'): left in the stream; the box keeps where its payload starts.
/// </summary>
public class PackedBox : EmbeddedStreamBox
{
    public PackedBox(uint size, ulong largeSize, BoxStream stream)
        : base(size, Mp4BoxTypes.MediaDataType, largeSize, stream)
    {
    }
}

/// <summary>
/// Handler reference ('hdlr'): the handler type ('vide', 'soun', ...) and a UTF-8 name.
/// </summary>
public class HandlerBox : FullBox
{
    public HandlerBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.HandlerType, 0ul, stream)
    {
        // 12 bytes of header and version/flags, then pre_defined, handler_type and 3 reserved words.
        if (size < 32u)
            throw new Exception("INVALID_FORMAT");
        stream.ReadUInt32();
        HandlerType = stream.ReadUInt32();
        for (int i = 0; i < 3; i++)
            stream.ReadUInt32();
        byte[] name = new byte[size - 32u];
        stream.ReadBytes(name, name.Length);
        int length = Array.IndexOf(name, (byte)0);
        Name = Encoding.UTF8.GetString(name, 0, length < 0 ? name.Length : length);
    }

    public uint HandlerType { get; private set; }

    public string Name { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32(0);
        stream.WriteUInt32(HandlerType);
        for (int i = 0; i < 3; i++)
            stream.WriteUInt32(0);
        byte[] name = Encoding.UTF8.GetBytes(Name);
        stream.WriteBytes(name, name.Length + 1);
    }
}

/// <summary>
/// File type ('ftyp'): major brand, minor version and the compatible brands.
/// </summary>
public class BundleBox : Mp4Box
{
    public BundleBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.FileTypeType)
    {
        if (size < 16u)
            throw new Exception("INVALID_FORMAT");
        MajorBrand = stream.ReadUInt32();
        MinorVersion = stream.ReadUInt32();
        CompatibleBrands = new List<uint>();
        for (uint i = 0; i < (size - 16u) / 4u; i++)
            CompatibleBrands.Add(stream.ReadUInt32());
    }

    public uint MajorBrand { get; private set; }

    public uint MinorVersion { get; private set; }

    public List<uint> CompatibleBrands { get; private set; }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt32(MajorBrand);
        stream.WriteUInt32(MinorVersion);
        foreach (var brand in CompatibleBrands)
            stream.WriteUInt32(brand);
    }
}

/// <summary>
/// Initial object descriptor ('iods'): one MPEG-4 descriptor.
/// </summary>
public class StringBox2 : FullBox
{
    public StringBox2(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.ObjectDescriptorBoxType, 0ul, stream)
    {
        if (size < 12u)
            throw new Exception("INVALID_FORMAT");
        Descriptor = new DescriptorReader().ReadDescriptor(new LimitedStream(stream, stream.Position, size - 12u));
    }

    public BaseDescriptor Descriptor { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        if (Descriptor != null)
            Descriptor.Write(stream);
    }
}

/// <summary>
/// User extension ('uuid'): a 16-byte extended type and its payload.
/// </summary>
public class PaddedBox : Mp4Box
{
    public PaddedBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.UuidType)
    {
        if (size < 24u || size > MaxBufferSize)
            throw new Exception("INVALID_FORMAT");
        UserType = new byte[16];
        stream.ReadBytes(UserType, UserType.Length);
        Data = new byte[size - 24u];
        stream.ReadBytes(Data, Data.Length);
    }

    public byte[] UserType { get; private set; }

    public byte[] Data { get; private set; }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteBytes(UserType, UserType.Length);
        stream.WriteBytes(Data, Data.Length);
    }
}

/// <summary>
/// Video media header ('vmhd'): graphics mode and opcolor.
/// </summary>
public class ReservedBox2 : FullBox
{
    public ReservedBox2(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.VideoMediaHeaderType, 0ul, stream)
    {
        GraphicsMode = stream.ReadUInt16();
        OpColor = new ushort[3];
        for (int i = 0; i < OpColor.Length; i++)
            OpColor[i] = stream.ReadUInt16();
    }

    public ushort GraphicsMode { get; private set; }

    public ushort[] OpColor { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt16(GraphicsMode);
        foreach (var value in OpColor)
            stream.WriteUInt16(value);
    }
}

/// <summary>
/// Sound media header ('smhd'): stereo balance as 8.8 fixed point.
/// </summary>
public class SoundMediaHeaderBox : FullBox
{
    public SoundMediaHeaderBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.SoundMediaHeaderType, 0ul, stream)
    {
        Balance = stream.ReadInt16();
        stream.ReadUInt16();
    }

    public short Balance { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt16((ushort)Balance);
        stream.WriteUInt16(0);
    }
}

/// <summary>
/// Hint media header ('hmhd'): PDU sizes and bit rates of a hint track.
/// </summary>
public class IndexedBox : FullBox
{
    public IndexedBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.HintMediaHeaderType, 0ul, stream)
    {
        MaxPduSize = stream.ReadUInt16();
        AvgPduSize = stream.ReadUInt16();
        MaxBitrate = stream.ReadUInt32();
        AvgBitrate = stream.ReadUInt32();
        stream.ReadUInt32();
    }

    public ushort MaxPduSize { get; private set; }

    public ushort AvgPduSize { get; private set; }

    public uint MaxBitrate { get; private set; }

    public uint AvgBitrate { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt16(MaxPduSize);
        stream.WriteUInt16(AvgPduSize);
        stream.WriteUInt32(MaxBitrate);
        stream.WriteUInt32(AvgBitrate);
        stream.WriteUInt32(0);
    }
}

/// <summary>
/// Movie SDP information ('rtp ' outside a sample description): description format and SDP text.
/// </summary>
public class SizedBox : Mp4Box
{
    public SizedBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.RtpHintSampleEntryType)
    {
        if (size < 12u || size > MaxBufferSize)
            throw new Exception("INVALID_FORMAT");
        DescriptionFormat = stream.ReadUInt32();
        byte[] sdpBytes = new byte[size - 12u];
        stream.ReadBytes(sdpBytes, sdpBytes.Length);
        SdpText = Encoding.UTF8.GetString(sdpBytes);
    }

    public uint DescriptionFormat { get; private set; }

    public string SdpText { get; private set; }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt32(DescriptionFormat);
        byte[] sdpBytes = Encoding.UTF8.GetBytes(SdpText);
        stream.WriteBytes(sdpBytes, sdpBytes.Length);
    }
}

/// <summary>
/// Timestamp offset ('tsro') of an RTP hint sample entry.
/// </summary>
public class StackedBox : Mp4Box
{
    public StackedBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.TimestampOffsetType)
    {
        Offset = stream.ReadInt32();
    }

    public int Offset { get; private set; }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt32((uint)Offset);
    }
}

/// <summary>
/// One track reference type box inside 'tref' ('hint', 'cdsc', 'chap', ...): referenced track IDs.
/// </summary>
public class BoundedBox : Mp4Box
{
    public BoundedBox(uint type, uint size, BoxStream stream)
        : base(size, type)
    {
        if (size < 8u)
            throw new Exception("INVALID_FORMAT");
        TrackIds = new List<uint>();
        for (uint i = 0; i < (size - 8u) / 4u; i++)
            TrackIds.Add(stream.ReadUInt32());
    }

    public List<uint> TrackIds { get; private set; }

    public override void WriteBody(BoxStream stream)
    {
        foreach (var id in TrackIds)
            stream.WriteUInt32(id);
    }
}

/// <summary>
/// Sample entry (ISO/IEC 14496-12 8.5.2): 6 reserved bytes and a data reference index, then the
/// fields of the entry's kind (ReadFields, ComputeLength), then child boxes.
/// </summary>
public class SampleEntryBase : DescriptorContainer
{
    public SampleEntryBase(uint size, uint type)
        : base(size, type)
    {
        DataReferenceIndex = 1;
    }

    public SampleEntryBase(uint size, uint type, BoxStream stream, BoxParser parser)
        : this(size, type)
    {
        ReadFields(stream);
        ParseChildren(stream, parser, size - 8u - ComputeLength());
    }

    public ushort DataReferenceIndex { get; private set; }

    /// <summary>
    /// Bytes of fields between the box header and the first child.
    /// </summary>
    public virtual uint ComputeLength()
    {
        return 8u;
    }

    public virtual void ReadFields(BoxStream stream)
    {
        stream.ReadBytes(new byte[6], 6);
        DataReferenceIndex = stream.ReadUInt16();
    }

    protected virtual void WriteFields(BoxStream stream)
    {
        stream.WriteBytes(new byte[6], 6);
        stream.WriteUInt16(DataReferenceIndex);
    }

    protected override void WriteHeader2(BoxStream writer)
    {
        WriteFields(writer);
    }

    public void ParseChildren(BoxStream stream, BoxParser parser, long size)
    {
        ReadChildren(stream, parser, size);
    }
}

/// <summary>
/// Visual sample entry (ISO/IEC 14496-12 12.1.3): picture size, resolution, frame count,
/// compressor name and depth.
/// </summary>
public class MessageBase : SampleEntryBase
{
    public MessageBase(uint size, uint type, BoxStream stream, BoxParser parser)
        : base(size, type, stream, parser)
    {
    }

    /// <summary>
    /// 86 bytes: the box header, the sample entry fields and the 70 bytes of visual fields.
    /// </summary>
    public MessageBase(uint type, ushort width, ushort height, ushort depth, string compressorName)
        : base(86u, type)
    {
        Width = width;
        Height = height;
        Depth = depth;
        CompressorName = compressorName;
    }

    public ushort Width { get; private set; }

    public ushort Height { get; private set; }

    public ushort Depth { get; private set; }

    public string CompressorName { get; private set; }

    public override uint ComputeLength()
    {
        return 70u + base.ComputeLength();
    }

    public override void ReadFields(BoxStream stream)
    {
        base.ReadFields(stream);
        // pre_defined, reserved and pre_defined[3].
        stream.ReadBytes(new byte[16], 16);
        Width = stream.ReadUInt16();
        Height = stream.ReadUInt16();
        // Horizontal and vertical resolution, reserved and frame count.
        stream.ReadBytes(new byte[14], 14);
        byte[] name = new byte[32];
        stream.ReadBytes(name, name.Length);
        CompressorName = Encoding.UTF8.GetString(name, 1, Math.Min((int)name[0], 31));
        Depth = stream.ReadUInt16();
        stream.ReadUInt16();
    }

    protected override void WriteFields(BoxStream stream)
    {
        base.WriteFields(stream);
        stream.WriteBytes(new byte[16], 16);
        stream.WriteUInt16(Width);
        stream.WriteUInt16(Height);
        stream.WriteUInt32(0x00480000u);
        stream.WriteUInt32(0x00480000u);
        stream.WriteUInt32(0);
        stream.WriteUInt16(1);
        byte[] name = new byte[32];
        byte[] nameBytes = Encoding.UTF8.GetBytes(CompressorName ?? "");
        name[0] = (byte)Math.Min(nameBytes.Length, 31);
        Array.Copy(nameBytes, 0, name, 1, name[0]);
        stream.WriteBytes(name, name.Length);
        stream.WriteUInt16(Depth);
        stream.WriteUInt16(0xFFFF);
    }
}

/// <summary>
/// RTP hint sample entry ('rtp ' inside a sample description): hint track versions and the
/// largest packet size, then its 'tims', 'tsro' and other child boxes.
/// </summary>
public class SizedParentedBox : SampleEntryBase
{
    public SizedParentedBox(uint size, BoxStream stream, BoxParser parser)
        : base(size, Mp4BoxTypes.RtpHintSampleEntryType, stream, parser)
    {
    }

    public ushort HintTrackVersion { get; private set; }

    public ushort HighestCompatibleVersion { get; private set; }

    public uint MaxPacketSize { get; private set; }

    public override uint ComputeLength()
    {
        return 8u + base.ComputeLength();
    }

    public override void ReadFields(BoxStream stream)
    {
        base.ReadFields(stream);
        HintTrackVersion = stream.ReadUInt16();
        HighestCompatibleVersion = stream.ReadUInt16();
        MaxPacketSize = stream.ReadUInt32();
    }

    protected override void WriteFields(BoxStream stream)
    {
        base.WriteFields(stream);
        stream.WriteUInt16(HintTrackVersion);
        stream.WriteUInt16(HighestCompatibleVersion);
        stream.WriteUInt32(MaxPacketSize);
    }
}

/// <summary>
/// One track of a movie: its 'trak' box and the movie timescale.
/// </summary>
public class Mp4Track
{
    public Mp4Track(TrackBox trackBox, BoxStream file, uint movieTimescale)
    {
        TrackBox = trackBox;
        MovieTimescale = movieTimescale;
    }

    public TrackBox TrackBox { get; private set; }

    public uint MovieTimescale { get; private set; }
}

/// <summary>
/// SL packet header configuration descriptor (ISO/IEC 14496-1): in MP4 files only the one-byte
/// predefined form.
/// </summary>
public class SlConfigDescriptor : BaseDescriptor
{
    public SlConfigDescriptor(BoxStream stream, uint headerSize, uint payloadSize)
        : base(Mp4DescriptorTag.SL_CONFIG, headerSize, payloadSize)
    {
        Predefined = stream.ReadUInt8();
    }

    public byte Predefined { get; private set; }

    public override void WriteContent(BoxStream writer)
    {
        writer.WriteUInt8(Predefined);
    }
}

namespace Basic.Parsing.ContentLevel.Mp4Parser
{
    /// <summary>
    /// Descriptor tags of ISO/IEC 14496-1.
    /// </summary>
    public enum Mp4DescriptorTag : byte
    {
        OD = 0x01,
        ES = 0x03,
        DECODER_CONFIG = 0x04,
        DECODER_SPECIFIC_INFO = 0x05,
        SL_CONFIG = 0x06,
        MP4_OD = 0x11
    }

    /// <summary>
    /// objectTypeIndication values of a decoder config descriptor.
    /// </summary>
    public enum Mp4ObjectTypeIndication : byte
    {
        MPEG4_AUDIO = 0x40
    }

    /// <summary>
    /// MPEG-4 audio object types (ISO/IEC 14496-3), as read from AudioSpecificConfig.
    /// </summary>
    public enum Mp4Mpeg4AudioObjectType : byte
    {
        AAC_MAIN = 1,
        AAC_LC = 2,
        AAC_SSR = 3,
        AAC_LTP = 4,
        SBR = 5
    }
}
