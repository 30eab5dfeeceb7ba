/*
 * A box whose body is two 32-bit words followed by raw bytes, read from or written to a BoxStream.
 */
using System;
using System.IO;

public class PayloadBox : Box2
{
    private byte[] data;
    
    private uint version;

    private uint flags;
    
    public PayloadBox(uint size, BoxStream stream) :
        base(size, BoxType.Payload)
    {
        // The minimum of 16 covers the 8-byte box header plus the two words; the data gets the
        // remainder, so size 40 yields 24 bytes.
        if (size < 16)
        {
            throw new InvalidDataException("Payload box size is too small.");
        }

        this.Version2 = stream.ReadUInt32();
        this.Flags = stream.ReadUInt32();
        this.Data = new byte[((size - 8) - 8)];
        stream.ReadBytes(this.Data, this.Data.Length);
    }

    /// <summary>
    /// The size is 16 plus the data length, matching what the reading constructor expects.
    /// </summary>
    public PayloadBox(uint version, uint flags, Byte[] data) :
        base(BoxType.Payload, (uint)(16 + data.Length))
    {
        this.Version2 = version;
        this.Flags = flags;       
        this.Data = data;
    }

    /// <summary>
    /// Writes the two words and then the data, in the order the reading constructor consumes them.
    /// </summary>
    override public void Write(BoxStream stream)
    {
        stream.WriteUInt32(this.Version2);
        stream.WriteUInt32(this.Flags);
        stream.WriteBytes(this.Data, this.Data.Length);
    }

    public Byte[] Data { get { { return data; } } private set { { data = value; } } }

    public uint Version2 { get { { return version; } } private set { { version = value; } } }

    public uint Flags { get { { return flags; } } private set { { flags = value; } } }

}
