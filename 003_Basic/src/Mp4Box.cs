/// <summary>
/// Base for boxes that have a size, a four-character type, an optional 64-bit large size and an
/// optional parent container. Write emits the header, then hands the body to the subclass's
/// WriteBody. A Size of 1 means the real size is in LargeSize, which changes both the header bytes
/// written and HeaderSize.
/// </summary>
public abstract class Mp4Box 
{
    public const int ShortHeaderSize = 8;
    public const int LargeHeaderSize = 16;
    public const int MaxBufferSize = 1 * 1024 * 1024;
    public const int ChunkSize = 256;
    public const int ReadChunkSize = 0x200;
    public const int FullHeaderSize = 12;
    public const int LargeFullHeaderSize = 20;
    private ulong largeSize;
    private DescriptorContainer parent;
    private uint size;
    private uint type;
    private byte version;

    public abstract void WriteBody(BoxStream stream);

    public Mp4Box(uint size, uint type)
        : this(size, type, 0ul) 
    {
    }

    /// <summary>
    /// LargeSize is stored as given but only written when size is 1.
    /// </summary>
    public Mp4Box(uint size, uint type, ulong largeSize) 
    {
        this.Size = size;
        this.Type = type;
        this.LargeSize = largeSize;
        return;
    }

    /// <summary>
    /// Shows the type as a four-character code, then Size, or LargeSize when Size is 1, and then
    /// the parent's type when a parent is set.
    /// </summary>
    public override string ToString() 
    {
        return ByteConverter.ToFourCC(this.Type) + "(" 
                + ((this.Size != 1) ? ("Size:" + this.Size) : ("LargeSize" + this.LargeSize)) 
                + (this.Parent != null ? (",Parent:" + ByteConverter.ToFourCC(this.Parent.Type)) : "") 
            + ")";
    }

    public virtual void Write(BoxStream stream) 
    {
        this.WriteHeader(stream);
        this.WriteBody(stream);
    }

    /// <summary>
    /// Writes the 32-bit size and the type, then the 64-bit large size only when Size is 1;
    /// HeaderSize must stay consistent with this.
    /// </summary>
    public virtual void WriteHeader(BoxStream stream)
    {
        stream.WriteUInt32(this.Size);
        stream.WriteUInt32(this.Type);

        if (this.Size == 1) 
        {
            stream.WriteUInt64(this.LargeSize);
        }
    }

    /// <summary>
    /// The header is 8 bytes normally and 16 when Size is 1, because of the extra 64-bit large
    /// size.
    /// </summary>
    public virtual int HeaderSize 
    {
        get 
        {
            return ShortHeaderSize + (this.Size == 1 ? 8 : 0);
        }
    }

    public ulong LargeSize 
    {
        get 
        {
            return this.largeSize;
        }

        private set 
        {
            this.largeSize = value;
        }
    }

    public DescriptorContainer Parent
{
        get 
        {
            return this.parent;
        }

        set 
        {
            this.parent = value;
        }
    }
    /// <summary>
    /// Subclasses may change this through the protected setter so that it tracks the bytes their
    /// WriteBody produces.
    /// </summary>
    public virtual uint Size
{
        get 
        {
            return this.size;
        }

        protected set 
        {
            this.size = value;
        }
    }

    public uint Type
{
        get 
        {
            return this.type;
        }

        private set 
        {
            this.type = value;
        }
    }

    public byte Version
{
        get 
        {
            return this.version;
        }

        protected set 
        {
            this.version = value;
        }
    }    
}
