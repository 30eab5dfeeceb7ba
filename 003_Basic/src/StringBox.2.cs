/*
 * A text box whose body is a zero-terminated UTF-8 string after an 8-byte header.
 */
using System;
using System.IO;
using System.Text;

public class StringBox : Box2
{
    private string text;

    public StringBox(string value) : 
        base(8, BoxType.Text)
    {
        this.Value = value;
        // Size grows by the encoded length plus a terminator: "abc" gives 8 + 3 + 1 = 12.
        this.Size += (uint)(Encoding.UTF8.GetBytes(this.Value).Length + 1);
    }

    public StringBox(uint size, BoxStream stream) :
        base(size, BoxType.Text)
    {
        // At least one body byte is needed for the terminator, and the upper bound keeps the int
        // cast from overflowing.
        if ((size < 9) || (size - 8 > int.MaxValue))
        {
            throw new InvalidDataException("Text box size is out of range.");
        }

        var length = (int)(size - 8);
        var bytes = new Byte[length];
        stream.ReadBytes(bytes, length);
        // Overwrites the last body byte with zero, so the body is terminated even if the stream's
        // last byte was not zero.
        bytes[length - 1] = 0;
        this.Value = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }

    override public void Write(BoxStream stream)
    {
        // A box of only 8 bytes has no body to write.
        if (this.Size > 8)
        {
            var bytes = Encoding.UTF8.GetBytes(this.Value);
            stream.WriteBytes(bytes, bytes.Length + 1);
            // Any size beyond header, text and terminator is filled with zero bytes.
            var padding = this.Size - (uint)(8 + bytes.Length + 1);
            while (0 != padding--)
            {
                stream.WriteByte(0);
            }
        }
    }

    public string Value { get { { return text; } } private set { { text = value; } } }
}
