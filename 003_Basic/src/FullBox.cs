/// <summary>
/// A box whose body starts with a one-byte version and 24-bit flags (ISO/IEC 14496-12 FullBox).
/// Boxes built from values take the version and flags; boxes read from a stream read them first.
/// </summary>
public abstract class FullBox : Mp4Box
{
    private uint _flags;

    protected FullBox(uint size, uint type)
        : this(size, type, 0ul, 0u, 0u)
    {
    }

    protected FullBox(uint size, uint type, ulong largeSize, uint version, uint flags)
        : base(size, type, largeSize)
    {
        Version = (byte)version;
        Flags = flags & 0xFFFFFFu;
    }

    protected FullBox(uint size, uint type, ulong largeSize, BoxStream stream)
        : base(size, type, largeSize)
    {
        uint word = stream.ReadUInt32();
        Version = (byte)(word >> 24);
        Flags = word & 0xFFFFFFu;
    }

    public uint Flags
    {
        get { return _flags; }
        protected set { _flags = value; }
    }

    /// <summary>
    /// The plain header plus the 4 bytes of version and flags.
    /// </summary>
    public override int HeaderSize
    {
        get { return base.HeaderSize + 4; }
    }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt32(((uint)Version << 24) | (Flags & 0xFFFFFFu));
        WriteContent(stream);
    }

    /// <summary>
    /// Writes the fields after version and flags.
    /// </summary>
    public virtual void WriteContent(BoxStream stream)
    {
        WriteFields(stream);
    }

    public virtual void WriteFields(BoxStream stream)
    {
    }
}
