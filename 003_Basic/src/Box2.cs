/// <summary>
/// Base class for records that start with a 32-bit size and a 32-bit type code, followed by a
/// 64-bit large size when the size field is 1. WriteRecord writes the header through WriteHeader
/// and then the body through the subclass's Write, so a subclass supplies only the body bytes.
/// HeaderLength gives the byte count that WriteHeader emits. Subclasses may change Size, but Type
/// and LargeSize are set only at construction, and Parent links the record to an enclosing BoxNode.
/// </summary>
public abstract class Box2 {
    public const int SmallHeaderSize = 8;
    public const int LargeHeaderSize = 16;
    public const int MaxBufferSize = 1048576;
    public const int ByteLimit = 256;
    public const int ChunkSize = 512;
    public const int FullBoxHeaderSize = 12;
    public const int ExtendedHeaderSize = 20;
    private ulong _largeSize;
    private BoxNode _parent;
    private uint _size;
    private uint _type;
    private byte _version;
    public abstract void Write(BoxStream stream);
    /// <summary>
    /// Sets the large size to zero, which only reaches the output when Size is 1.
    /// </summary>
    public Box2(uint size, uint type) : this(size, type, 0ul) {
    }
    public Box2(uint size, uint type, ulong largeSize) {
        Size = size;
        Type = type;
        LargeSize = largeSize;
    }
    public override string ToString() {
        return string.Concat(new string[]{BigEndianBytes.ToFourCC(Type), "(", Size != 1u ? string.Concat((object)"Size:", (object)Size) : string.Concat((object)"LargeSize", (object)LargeSize), Parent != null ? string.Concat(",Parent:", BigEndianBytes.ToFourCC(Parent.Type)) : "", ")"});
    }
    public virtual void WriteRecord(BoxStream stream) {
        WriteHeader(stream);
        Write(stream);
    }
    public virtual void WriteHeader(BoxStream stream) {
        stream.WriteUInt32(Size);
        stream.WriteUInt32(Type);
        // A size of 1 marks that the real length follows as 64 bits, so the header grows from 8 to
        // 16 bytes, matching HeaderLength.
        if (Size == 1u) {
            stream.WriteUInt64(LargeSize);
        }
    }
    public virtual int HeaderLength {
        get {
            return 8 + (Size == 1u ? 8 : 0);
        }
    }
    public ulong LargeSize {
        get {
            return _largeSize;
        }
        private set {
            _largeSize = value;
        }
    }
    public BoxNode Parent {
        get {
            return _parent;
        }
        set {
            _parent = value;
        }
    }
    public virtual uint Size {
        get {
            return _size;
        }
        protected set {
            _size = value;
        }
    }
    public uint Type {
        get {
            return _type;
        }
        private set {
            _type = value;
        }
    }
    public byte Version {
        get {
            return _version;
        }
        private set {
            _version = value;
        }
    }
}
