/*
 * Reads and writes a URL data entry box. When flag bit 0 is clear, the bytes after a 12-byte
 * header hold a UTF-8 location string. The reading constructor decodes the whole remainder. Write
 * emits the string back, adds a zero byte, then zero-pads the body out to Size.
 */
using System;
using System.Text;

using Basic.Parsing.ContentLevel;

/// <summary>
/// Data entry URL box representation.
/// </summary>
public class DataEntryUrlBox : Box
{
    string _u8uLocation;

    /// <summary>
    /// Creates a header-only box of size 12 with flags 1, so Write emits no body.
    /// </summary>
    public DataEntryUrlBox()
        : base(
            12,
            BoxType.DataEntryUrlBox,
            0,
            0,
            1)
    {
    }

    public DataEntryUrlBox(
        uint u32ChildLength,
        BoxStream oReadStream
    )
        : base(u32ChildLength, BoxType.DataEntryUrlBox, 0, oReadStream)
    {
        // Flag bit 0 set means no location follows, so nothing is read and Location stays null.
        if (0 == (Flags & 0x000001))
        {
            // The 12 header bytes are counted in the child length; for example, a length of 30
            // leaves 18 bytes of URL data.
            int len = (int)u32ChildLength - 12;
            if (len > 0)
            {
                byte[] urlBuf = new byte[len];
                oReadStream.SafeToMemory(urlBuf, len);
                Location = System.Text.Encoding.UTF8.GetString(urlBuf, 0, urlBuf.Length);
            }
        }
    }

    public override void Write(BoxStream oWriteStream)
    {
        if (0 == (Flags & 0x000001))
        {
            // Only a box larger than its header carries a location.
            if (Size > 12)
            {
                byte[] URLBytes = System.Text.Encoding.UTF8.GetBytes(Location);
                oWriteStream.WriteBytes(URLBytes, URLBytes.Length);
                oWriteStream.WriteUInt8((byte)0);
                // Pads so the body fills Size; for example, Size 30 with a 10-byte URL gives 30 -
                // (12 + 10 + 1) = 7 zero bytes.
                int stuffBytesLen = (int)Size - (12 + URLBytes.Length + 1);
                while (stuffBytesLen-- > 0)
                {
                    oWriteStream.WriteUInt8((byte)0);
                }
            }
        }
    }

    public string Location
    {
        get
        {
            return _u8uLocation;
        }
        private set
        {
            _u8uLocation = value;
        }
    }
}
