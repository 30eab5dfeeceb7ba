/// <summary>
/// Reads and writes a sample entry with 20 bytes of common fields followed by a variant block that
/// Kind selects: 16 bytes for Kind 1, or 36 bytes plus an optional trailing payload for Kind 2. Any
/// other Kind has no variant block. ReadFields, WriteFields and ComputeLength must agree on this
/// layout, because the parsing constructor subtracts ComputeLength from the box size to find the
/// bytes left for child boxes. For Kind 2, the Timestamp and Channel properties are backed by Ratio
/// and Mode rather than by their own fields.
/// </summary>
public class ExtendedRecord : SampleEntryBase
{
    private ushort channel;

    private uint timestamp;

    private ushort sequence;

    private ushort window;

    private ushort flags;

    private uint checksum;

    private uint length;

    private uint offset;

    private uint token;

    private uint nonce;

    private uint salt;

    private uint mode;

    private byte[] payload;

    private uint code;

    private uint tag;

    private uint digest;

    private double ratio;

    private uint payloadSize;

    private uint epoch;

    private ushort kind;

    private ushort region;

    public ExtendedRecord(uint size, uint type, BoxStream stream, BoxParser parser) : base(size, type)
    {
        // Fields must be read before ComputeLength is called, because the length depends on the
        // Kind and payload just read. What remains after the 8-byte deduction and the body length
        // goes to ParseChildren; for example, size 80 with Kind 1 and a base length B leaves 80 -
        // 8 - (36 + B) bytes for children.
        this.ReadFields(stream);
        this.ParseChildren(stream, parser, size - 8u - this.ComputeLength());
    }

    public ExtendedRecord(uint type, uint timestamp, ushort region, ushort channel) : base(8u, type)
    {
        // Kind is set first because the Timestamp setter consults it; with Kind 0 the timestamp
        // goes to its own field rather than into Ratio.
        this.Kind = 0;
        this.Flags = 0;
        this.Epoch = 0u;
        this.Channel = channel;
        this.Region = region;
        this.Sequence = 0;
        this.Window = 0;
        this.Timestamp = timestamp;
        this.Token = 0u;
        this.Length = 0u;
        this.Checksum = 0u;
        this.Offset = 0u;
        this.PayloadSize = 0u;
        this.Ratio = 0.0;
        this.Mode = 0u;
        this.Digest = 0u;
        this.Nonce = 0u;
        this.Code = 0u;
        this.Salt = 0u;
        this.Tag = 0u;
        // Adds the 20 bytes of common fields, since Kind 0 has no variant block.
        this.Size += 20u;
    }

    public override uint ComputeLength()
    {
        // The common fields are 2+2+4+2+2+2+2+4 = 20 bytes. Kind 1 adds four 4-byte values (16).
        // Kind 2 adds PayloadSize, the 8-byte Ratio and six 4-byte values (36) plus the payload,
        // so a 28-byte payload gives 20 + base + 64.
        uint length = 20u + base.ComputeLength();
        if (this.Kind == 1)
        {
            return length + 16u;
        }
        if (this.Kind == 2)
        {
            length += (uint)(36 + ((this.Payload == null) ? 0 : this.Payload.Length));
        }
        return length;
    }

    public override void ReadFields(BoxStream stream)
    {
        base.ReadFields(stream);
        // Kind is read before Timestamp so that the Timestamp setter knows where to store the
        // value.
        this.Kind = stream.ReadUInt16();
        this.Flags = stream.ReadUInt16();
        this.Epoch = stream.ReadUInt32();
        this.Channel = stream.ReadUInt16();
        this.Region = stream.ReadUInt16();
        this.Sequence = stream.ReadUInt16();
        this.Window = stream.ReadUInt16();
        // When Kind is 2, this value lands in Ratio and is then overwritten by the ReadDouble
        // below, so for that kind the timestamp bytes are not kept.
        this.Timestamp = stream.ReadUInt32();
        if (this.Kind == 1)
        {
            this.Token = stream.ReadUInt32();
            this.Length = stream.ReadUInt32();
            this.Checksum = stream.ReadUInt32();
            this.Offset = stream.ReadUInt32();
            return;
        }
        if (this.Kind == 2)
        {
            this.PayloadSize = stream.ReadUInt32();
            this.Ratio = stream.ReadDouble();
            this.Mode = stream.ReadUInt32();
            this.Digest = stream.ReadUInt32();
            this.Nonce = stream.ReadUInt32();
            this.Code = stream.ReadUInt32();
            this.Salt = stream.ReadUInt32();
            this.Tag = stream.ReadUInt32();
            // Only the part of PayloadSize above 72 is read as Payload; PayloadSize 100 reads 28
            // bytes, and 72 or less reads none. The excess is checked against this box's Size
            // before allocating, and a larger value throws InvalidDataException.
            if (this.PayloadSize > 72u)
            {
                uint payloadLength = this.PayloadSize - 72u;
                if (payloadLength > this.Size)
                {
                    throw new System.IO.InvalidDataException("Payload size exceeds the size of the enclosing box.");
                }
                this.Payload = new byte[payloadLength];
                stream.ReadBytes(this.Payload, unchecked((int)payloadLength));
            }
            // Zeroes the Kind 1 fields, which the Kind 2 layout does not contain.
            this.Offset = (this.Checksum = (this.Token = (this.Length = 0u)));
            return;
        }
        // With no variant block, every variant number and Ratio is zeroed, while Payload is left
        // as it was.
        this.Token = (this.Length = (this.Checksum = (this.Offset = (this.PayloadSize = (this.Mode = (this.Digest = (this.Nonce = (this.Code = (this.Salt = (this.Tag = 0u))))))))));
        this.Ratio = 0.0;
    }

    protected override void WriteFields(BoxStream stream)
    {
        base.WriteFields(stream);
        stream.WriteUInt16(this.Kind);
        stream.WriteUInt16(this.Flags);
        stream.WriteUInt32(this.Epoch);
        // For Kind 2 this writes the low 16 bits of Mode, because of the Channel getter.
        stream.WriteUInt16(this.Channel);
        stream.WriteUInt16(this.Region);
        stream.WriteUInt16(this.Sequence);
        stream.WriteUInt16(this.Window);
        // For Kind 2 this writes Ratio truncated to uint rather than the timestamp field, because
        // of the Timestamp getter.
        stream.WriteUInt32(this.Timestamp);
        if (this.Kind == 1)
        {
            stream.WriteUInt32(this.Token);
            stream.WriteUInt32(this.Length);
            stream.WriteUInt32(this.Checksum);
            stream.WriteUInt32(this.Offset);
            return;
        }
        if (this.Kind == 2)
        {
            stream.WriteUInt32(this.PayloadSize);
            stream.WriteDouble(this.Ratio);
            stream.WriteUInt32(this.Mode);
            stream.WriteUInt32(this.Digest);
            stream.WriteUInt32(this.Nonce);
            stream.WriteUInt32(this.Code);
            stream.WriteUInt32(this.Salt);
            stream.WriteUInt32(this.Tag);
            // A null Payload writes nothing, matching ComputeLength, which counts it as zero
            // bytes.
            if (this.Payload != null)
            {
                stream.WriteBytes(this.Payload, this.Payload.Length);
            }
        }
    }

    public ushort Channel
    {
        get
        {
            // For Kind 2, Channel keeps only the low 16 bits of Mode; for example, Mode 0x12345
            // yields 0x2345.
            if (this.Kind == 2)
            {
                return (ushort)this.Mode;
            }
            return this.channel;
        }
        private set
        {
            this.channel = value;
        }
    }

    public ushort Sequence
    {
        get
        {
            return this.sequence;
        }
        private set
        {
            this.sequence = value;
        }
    }

    public ushort Window
    {
        get
        {
            return this.window;
        }
        private set
        {
            this.window = value;
        }
    }

    public ushort Flags
    {
        get
        {
            return this.flags;
        }
        private set
        {
            this.flags = value;
        }
    }

    public uint Checksum
    {
        get
        {
            return this.checksum;
        }
        private set
        {
            this.checksum = value;
        }
    }

    public uint Length
    {
        get
        {
            return this.length;
        }
        private set
        {
            this.length = value;
        }
    }

    public uint Offset
    {
        get
        {
            return this.offset;
        }
        private set
        {
            this.offset = value;
        }
    }

    public uint Token
    {
        get
        {
            return this.token;
        }
        private set
        {
            this.token = value;
        }
    }

    public uint Nonce
    {
        get
        {
            return this.nonce;
        }
        private set
        {
            this.nonce = value;
        }
    }

    public uint Salt
    {
        get
        {
            return this.salt;
        }
        private set
        {
            this.salt = value;
        }
    }

    public uint Mode
    {
        get
        {
            return this.mode;
        }
        private set
        {
            this.mode = value;
        }
    }

    public byte[] Payload
    {
        get
        {
            return this.payload;
        }
        private set
        {
            this.payload = value;
        }
    }

    public uint Code
    {
        get
        {
            return this.code;
        }
        private set
        {
            this.code = value;
        }
    }

    public uint Tag
    {
        get
        {
            return this.tag;
        }
        private set
        {
            this.tag = value;
        }
    }

    public uint Digest
    {
        get
        {
            return this.digest;
        }
        private set
        {
            this.digest = value;
        }
    }

    public double Ratio
    {
        get
        {
            return this.ratio;
        }
        private set
        {
            this.ratio = value;
        }
    }

    public uint PayloadSize
    {
        get
        {
            return this.payloadSize;
        }
        private set
        {
            this.payloadSize = value;
        }
    }

    public uint Epoch
    {
        get
        {
            return this.epoch;
        }
        private set
        {
            this.epoch = value;
        }
    }

    public ushort Kind
    {
        get
        {
            return this.kind;
        }
        private set
        {
            this.kind = value;
        }
    }

    public uint Timestamp
    {
        get
        {
            // For Kind 2 the value comes from Ratio truncated toward zero, so 12.9 gives 12, and
            // the setter likewise stores into Ratio for that kind.
            if (this.Kind == 2)
            {
                return (uint)this.Ratio;
            }
            return this.timestamp;
        }
        private set
        {
            if (this.Kind == 2)
            {
                this.Ratio = (double)value;
                return;
            }
            this.timestamp = value;
        }
    }

    public ushort Region
    {
        get
        {
            return this.region;
        }
        private set
        {
            this.region = value;
        }
    }
}
