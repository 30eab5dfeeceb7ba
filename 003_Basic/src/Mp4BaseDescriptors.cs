/*
 * Parses MPEG-4 descriptors from a BoxStream and writes them back. DescriptorReader reads a tag
 * byte and a variable-length size, builds the descriptor class matching the tag, then seeks past
 * the declared payload. BaseDescriptor keeps the tag, header size and payload size and writes the
 * header, while each subclass writes its own content. DecoderConfigDescriptor reads its fixed
 * fields and then calls DescriptorReader again over the rest of its payload to collect nested
 * descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Parsing.ContentLevel.Mp4Parser;

/// <summary>
/// MPEG-4 descriptor
/// </summary>
public class DecoderConfigDescriptor : BaseDescriptor {
    UInt32 m_bufferSize, m_maxBitrate, m_avgBitrate;
    Mp4ObjectTypeIndication m_objectType;
    byte m_streamType;
    bool m_dsiFlag = false;


    public DecoderConfigDescriptor(BoxStream file, uint headerSize, uint size) : base(Mp4DescriptorTag.DECODER_CONFIG, headerSize, size) {
        BaseDescriptor child;
        long pos = file.Position;

        // The fixed part is 13 bytes: object type, one byte with the stream type in the top six
        // bits and the upstream flag in bit 1, a 24-bit buffer size and two 32-bit bitrates.
        ObjectType = (Mp4ObjectTypeIndication)file.ReadByte();
        byte mixedByte = file.ReadByte();
        StreamType = (byte)((mixedByte >> 2) & 0x3f);
        UpstreamFlag = ((mixedByte & 0x02) != 0);
        BufferSize = file.ReadUInt24();
        MaxBitrate = file.ReadUInt32();
        AverageBitrate = file.ReadUInt32();

        var childStart = file.Position;
        SubDescriptors = new List<BaseDescriptor>();
        DescriptorReader reader = new DescriptorReader();
        // Children are read from a view limited to the payload bytes left after the fixed fields,
        // e.g. a payload of 30 leaves 17; ReadDescriptor returns null once that view has no bytes
        // left.
        LimitedStream childrenBytes = new LimitedStream(file, childStart, size - (uint)(childStart - pos));
        while ((child = reader.ReadDescriptor(childrenBytes)) != null) {
            SubDescriptors.Add(child);
        }
    }

    public override void WriteContent(BoxStream writer) {
        writer.WriteByte((byte)ObjectType);
        byte mixedByte = (byte)(
            (StreamType << 2) |     // 6 bits  streamType
            ((UpstreamFlag ? (1 << 1) : 0)) |        // 1 bit   upstreamFlag
             (1));                                   // 1 bit   reserver = 1;
        writer.WriteByte(mixedByte);

        writer.WriteUInt24(BufferSize);                      // 3 bytes
        writer.WriteUInt32(MaxBitrate);                      // 4 bytes
        writer.WriteUInt32(AverageBitrate);                  // 4 bytes

        // Each child writes its own tag and size header through Write, ahead of its content.
        foreach (var child in SubDescriptors) {
            child.Write(writer);                             // children
        }
    }


    public List<BaseDescriptor> SubDescriptors { get; private set; }

    public UInt32 AverageBitrate {
        get { return m_avgBitrate; }
        private set { m_avgBitrate = value; }
    }


    public UInt32 MaxBitrate {
        get { return m_maxBitrate; }
        private set { m_maxBitrate = value; }
    }


    public UInt32 BufferSize {
        get { return m_bufferSize; }
        private set { m_bufferSize = value; }
    }


    /// <summary>
    /// Returns the first nested descriptor tagged DECODER_SPECIFIC_INFO, or null if there is none.
    /// </summary>
    public DecoderSpecificInfoDescriptor DecoderSpecificInfo {
        get { return (DecoderSpecificInfoDescriptor)SubDescriptors.FirstOrDefault(d => d.Tag == Mp4DescriptorTag.DECODER_SPECIFIC_INFO); }
    }


    public Mp4ObjectTypeIndication ObjectType {
        get { return m_objectType; }
        private set { m_objectType = value; }
    }


    public byte StreamType {
        get { return m_streamType; }
        private set { m_streamType = value; }
    }


    public bool UpstreamFlag {
        get { return m_dsiFlag; }
        private set { m_dsiFlag = value; }
    }
}


/// <summary>
/// WARNING: Just a raw buffer at the moment
/// </summary>
public class DecoderSpecificInfoDescriptor : BaseDescriptor {

    public DecoderSpecificInfoDescriptor(BoxStream file, uint headerSize, uint size) : base(Mp4DescriptorTag.DECODER_SPECIFIC_INFO, headerSize, size) {
        // The payload is kept as raw bytes; a size beyond what the stream still holds is rejected.
        if (size > file.Length - file.Position)
            throw new Exception("INVALID_FORMAT");
        Info = new byte[size];
        file.ReadBytes(Info, (int)size);
    }


    public override void WriteContent(BoxStream writer) {
        // Writes the full length of Info rather than PayloadSize, and nothing when PayloadSize is
        // zero or Info is null.
        if (PayloadSize != 0 && Info != null)
            writer.WriteBytes(Info, Info.Length);
    }


    public byte[] Info { get; private set; }
}


/// <summary>
/// Abstract MPEG-4 Descriptor Base class.
/// </summary>
public abstract class BaseDescriptor {
    UInt32 m_headerSize;
    UInt32 m_size;
    Mp4DescriptorTag m_tag;

    public abstract void WriteContent(BoxStream writer);


    public BaseDescriptor(Mp4DescriptorTag tag, UInt32 headerSize, UInt32 size) {
        Tag = tag;
        m_headerSize = headerSize;
        m_size = size;

        // One tag byte plus one to four size bytes gives the allowed range of 2 to 5.
        if (headerSize < 2 || headerSize > 5) {
            throw new Exception();
        }
    }


    public virtual void Write(BoxStream writer) {
        writer.WriteByte((byte)Tag);
        // The size goes into HeaderSize - 1 bytes of 7 bits each, most significant first, with
        // 0x80 set on every byte but the last; e.g. HeaderSize 3 and PayloadSize 200 give 0x81
        // 0x48. Bits above 7 × (HeaderSize - 1) are not written.
        if(HeaderSize - 1 > 8 || HeaderSize < 2) throw new Exception("Wrong value for HeaderSize");
        uint itemp = PayloadSize;
        byte[] byteArray = new byte[8];
        byteArray[HeaderSize - 2] = (byte)(itemp & 0x7f);
        for(int i=(int)HeaderSize-3; i>=0; i--) {
            itemp >>= 7;
            byteArray[i] = (byte)((itemp & 0x7f) | 0x80);
        }

        writer.WriteBytes(byteArray, (int)(HeaderSize - 1));
        WriteContent(writer);
    }


    public uint HeaderSize {
        get { return m_headerSize; }
        set { m_headerSize = value; }
    }


    public UInt32 PayloadSize {
        get { return m_size; }
        set { m_size = value; }
    }


    public uint TotalSize {
        get { return HeaderSize + PayloadSize; }
    }


    public Mp4DescriptorTag Tag {
        get { return m_tag; }
        set { m_tag = value; }
    }
}


public class DescriptorReader {

    public BaseDescriptor ReadDescriptor(BoxStream stream) {
        if (stream.Length - stream.Position == 0)
            return null;

        BaseDescriptor descriptor = null;
        long start = stream.Position;
        Mp4DescriptorTag tag = (Mp4DescriptorTag)stream.ReadByte();
        uint payloadSize = 0;
        uint headerSize = 1;
        // At most four size bytes are read, stopping early at a byte whose top bit is clear, so
        // headerSize ends between 2 and 5; the bytes 0x81 0x48 give payloadSize 200 and headerSize
        // 3.
        uint remaining = 4;
        byte value;
        do {
            headerSize++;
            value = stream.ReadByte();
            payloadSize = (payloadSize << 7) + (value & 0x7fU);
        } while (--remaining != 0 && (value & 0x80) != 0);

        switch (tag) {
            case Mp4DescriptorTag.OD:
            case Mp4DescriptorTag.MP4_OD:
                descriptor = new ContainerDescriptor(stream, tag, headerSize, payloadSize);
                break;
            case Mp4DescriptorTag.ES:
                descriptor = new EsDescriptor(stream, headerSize, payloadSize);
                break;
            case Mp4DescriptorTag.DECODER_CONFIG:
                descriptor = new DecoderConfigDescriptor(stream, headerSize, payloadSize);
                break;
            case Mp4DescriptorTag.DECODER_SPECIFIC_INFO:
                descriptor = new DecoderSpecificInfoDescriptor(stream, headerSize, payloadSize);
                break;
            case Mp4DescriptorTag.SL_CONFIG:
                // An SL config descriptor must carry exactly one payload byte.
                if (payloadSize != 1)
                    throw new Exception("INVALID_FORMAT");
                descriptor = new SlConfigDescriptor(stream, headerSize, payloadSize);
                break;
            default:
                // Tags not matched above are kept as raw data.
                descriptor = new RawDataBox(stream, tag, headerSize, payloadSize);
                break;
        }

        // Seeking to the declared end makes the next read start right after this descriptor,
        // however many bytes its constructor consumed.
        stream.Seek(start + headerSize + payloadSize);
        return descriptor;
    }
}
