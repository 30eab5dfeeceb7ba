/*
 * Writes and reads a box whose body is a UTF-8 string followed by a zero byte, with Size covering
 * the 8-byte header plus that body.
 */
using System.Text;

/// <summary>
/// Box that holds a zero-terminated UTF-8 string.
/// </summary>
public class StringBox : Mp4Box
{
    public StringBox(string value)
        : base(8u, Mp4BoxTypes.IdentifierType)
    {
        Value = value;
        // Adds the UTF-8 byte count plus one terminator to the 8-byte header, so "abc" gives 12.
        Size = Size + (uint)(Encoding.UTF8.GetByteCount(Value) + 1);
    }

    /// <summary>
    /// Read from stream Ctor.
    /// </summary>
    public StringBox(uint length, BoxStream stream)
        : base(length, Mp4BoxTypes.IdentifierType)
    {
        int dataLength = (int)length - 8;
        byte[] data = new byte[dataLength];
        stream.ReadAllBytes(data, dataLength);
        // Forces the final byte to zero so the decoded text ends in a terminator even when the
        // stream's last byte was not zero.
        data[dataLength - 1] = 0;
        Value = Encoding.UTF8.GetString(data, 0, data.Length);
    }

    public override void WriteBody(BoxStream stream)
    {
        // A box of only the 8-byte header has no body to write.
        if (Size > 8u)
        {
            byte[] data = Encoding.UTF8.GetBytes(Value);
            stream.WriteAllBytes(data, data.Length + 1);
            // Any Size beyond header, string and terminator is filled with zeros; Size 16 with
            // "abc" writes 4 padding bytes.
            uint padding = Size - (uint)(8 + data.Length + 1);
            while (padding-- != 0u)
            {
                stream.WriteByte(0);
            }
        }
    }

    public string Value { get; private set; }
}
