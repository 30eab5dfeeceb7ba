/*
 * Checks that the tagged items in a byte stream are complete by consuming each item's bytes
 * through a BufferedStreamReader and reporting whether every needed byte was there. Two public
 * tables drive this: TagLengths gives a fixed short value per tag id, and TagValidators maps other
 * tag ids to delegates that read a small header, work out the body length and skip it with
 * SkipRepeated. Validators share helpers such as ReadBytes, CheckLengthHeaderWithSize and
 * CheckLengthByLastHeaderByte, which branch on header bytes into nested checks. The class holds no
 * mutable state. The stream position lives in the reader the caller passes, so each call moves
 * that reader forward as a side effect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Resources;
using Gardalor;
using GUISDK;
using GUISDK.Helpers;

internal static class PayloadValidator
{
    /// <summary>
    /// Four block sizes, collected in order into BlockSizes below.
    /// </summary>
    private const int FirstBlockSize = 0x1000;
    private const int SecondBlockSize = 0x1B00;
    private const int ThirdBlockSize = 0x1D00;
    private const int FourthBlockSize = 0x1C00;

    /// <summary>
    /// Signature every entry in TagValidators shares. A validator consumes its item's bytes from
    /// the reader and returns false when a read or advance fails.
    /// </summary>
    public delegate bool SpdLenCheckFunc(BufferedStreamReader streamReader);

    public static readonly int[] BlockSizes = new int[]
    {
        FirstBlockSize,
        SecondBlockSize,
        ThirdBlockSize,
        FourthBlockSize
    };

    /// <summary>
    /// These four ids also appear in TagLengths, each with the value 1.
    /// </summary>
    public static readonly int[] AlternateBlockIds = new int[]
    {
        0x1B4A,
        0x1B4B,
        0x1B64,
        0x1B65
    };

    /// <summary>
    /// Collection-initializer entries are added one by one, so a repeated key would throw during
    /// static initialization. Key order does not matter for lookups, so 0x1D4C sitting before
    /// 0x1D49 is harmless.
    /// </summary>
    public static readonly Dictionary<int, short> TagLengths = new Dictionary<int, short>()
    {
        { 0x1005, 1 },
        { 0x1B0C, 0 },
        { 0x1B20, 1 },
        { 0x1B21, 1 },
        { 0x1B24, 2 },
        { 0x1B25, 1 },
        { 0x1B2D, 1 },
        { 0x1B32, 0 },
        { 0x1B33, 1 },
        { 0x1B3C, 0 },
        { 0x1B3D, 1 },
        { 0x1B3F, 1 },
        { 0x1B40, 0 },
        { 0x1B45, 1 },
        { 0x1B47, 1 },
        { 0x1B4A, 1 },
        { 0x1B4B, 1 },
        { 0x1B4C, 0 },
        { 0x1B4D, 1 },
        { 0x1B52, 1 },
        { 0x1B53, 0 },
        { 0x1B54, 1 },
        { 0x1B55, 1 },
        { 0x1B56, 1 },
        { 0x1B57, 8 },
        { 0x1B5C, 2 },
        { 0x1B61, 1 },
        { 0x1B63, 2 },
        { 0x1B64, 1 },
        { 0x1B65, 1 },
        { 0x1B69, 0 },
        { 0x1B6D, 0 },
        { 0x1B70, 3 },
        { 0x1B72, 1 },
        { 0x1B74, 1 },
        { 0x1B75, 1 },
        { 0x1B76, 0 },
        { 0x1B7B, 2 },
        { 0x1C21, 1 },
        { 0x1C26, 0 },
        { 0x1C2D, 1 },
        { 0x1C2E, 0 },
        { 0x1C3F, 2 },
        { 0x1C43, 1 },
        { 0x1C53, 2 },
        { 0x1C57, 1 },
        { 0x1C70, 2 },
        { 0x1D21, 1 },
        { 0x1D24, 2 },
        { 0x1D2F, 1 },
        { 0x1D3A, 1 },
        { 0x1D42, 1 },
        { 0x1D48, 1 },
        { 0x1D4C, 2 },
        { 0x1D49, 2 },
        { 0x1D50, 2 },
        { 0x1D54, 2 },
        { 0x1D57, 2 },
        { 0x1D5C, 2 },
        { 0x1D5E, 3 },
        { 0x1D61, 1 },
        { 0x1D62, 1 },
        { 0x1D63, 0 },
        { 0x1D66, 1 },
        { 0x1D67, 4 },
        { 0x1D68, 1 },
        { 0x1D6A, 1 },
        { 0x1D72, 1 },
        { 0x1D77, 1 },
        { 0x1D7A, 3 }
    };
    /// <summary>
    /// Several tags share one validator: 0x1B28 and 0x1C28 both use a 3-byte header with a 2-byte
    /// size, and 0x1D51 and 0x1D76 both use the data-compare check. The two lambdas returning true
    /// accept their tag without consuming any bytes.
    /// </summary>
    public static readonly Dictionary<int, SpdLenCheckFunc> TagValidators =
        new Dictionary<int, SpdLenCheckFunc>()
    {
        { 0x1014, CheckLengthByCommandCode },
        { 0x1004, CheckLengthSimpleHeader1Byte1SizeBytes4 },
        { 0x1B26, CheckLengthSimpleHeader1Byte2SizeBytes4 },
        { 0x1B28, CheckLengthSimpleHeader1Byte3SizeBytes2 },
        { 0x1B2A, CheckLengthSimpleHeader1Byte3SizeBytes4 },
        { 0x1B44, CheckLengthVirtualKeyboardShow },
        { 0x1C28, CheckLengthSimpleHeader1Byte3SizeBytes2 },
        { 0x1C32, reader => true },
        { 0x1C67, CheckLengthErrorMessage },
        { 0x1C71, CheckLength2MandatoryBitmaps },
        { 0x1D38, CheckLength1ByteSize },
        { 0x1D28, CheckLengthICMStatusChange },
        { 0x1D2A, CheckLengthReturnICM },
        { 0x1D43, CheckLength1Byte },
        { 0x1D44, reader => true },
        { 0x1D51, CheckLengthSC22DataCompare },
        { 0x1D56, CheckLengthSC22PhotoResult },
        { 0x1D6B, CheckLengthSC22TrackDataResult },
        { 0x1D76, CheckLengthSC22DataCompare },
    };

    /// <summary>
    /// Moves the reader forward count bytes and stops at the first failed Advance. A zero or
    /// negative count skips nothing and returns true, so a derived length of -1 is treated as an
    /// empty body.
    /// </summary>
    public static bool SkipRepeated(BufferedStreamReader reader, long count)
    {
        for (int i = 0; i < count; i++)
        {
            if (!reader.Advance())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// One header byte: a value of 4 or less ends the item at once, and a larger value consumes
    /// exactly one more byte.
    /// </summary>
    private static bool CheckLengthSimpleHeader1Byte1SizeBytes4(BufferedStreamReader reader)
    {
        byte value;
        bool isRead = reader.TryReadByte(out value);
        if (isRead && value <= 4)
        {
            return true;
        }
        return isRead && reader.Advance();
    }

    /// <summary>
    /// The non-short-circuit &amp; makes every header read run even after one fails, so the reader
    /// always tries to consume the full 5-byte header before failure is reported.
    /// </summary>
    private static bool CheckLengthSimpleHeader1Byte2SizeBytes4(BufferedStreamReader reader)
    {
        byte itemSize, reserved1, reserved2, itemCount;
        bool isRead = reader.Advance();
        isRead = reader.TryReadByte(out itemSize) & isRead;
        isRead = reader.TryReadByte(out reserved1) & isRead;
        isRead = reader.TryReadByte(out reserved2) & isRead;
        isRead = reader.TryReadByte(out itemCount) & isRead;
        // Example: itemSize 4 and itemCount 2 give (2 + 1) * 4 - 1 = 11 bytes to skip.
        int length = (itemCount + 1) * itemSize - 1;
        return isRead && SkipRepeated(reader, length);
    }

    private static bool CheckLengthSimpleHeader1Byte3SizeBytes2(BufferedStreamReader reader)
    {
        return CheckLengthHeaderWithSize(reader, 3);
    }

    /// <summary>
    /// Header is a type byte followed by a 16-bit little-endian count.
    /// </summary>
    private static bool CheckLengthSimpleHeader1Byte3SizeBytes4(BufferedStreamReader reader)
    {
        byte type, lengthLow, lengthHigh;
        bool isRead = reader.TryReadByte(out type);
        isRead = reader.TryReadByte(out lengthLow) & isRead;
        isRead = reader.TryReadByte(out lengthHigh) & isRead;
        // Example: lengthLow 0x10 and lengthHigh 0x01 give 272, and type 32 or 33 triples this to
        // 816.
        int length = lengthLow + lengthHigh * 256;
        if (type == 32 || type == 33)
        {
            length *= 3;
        }
        return isRead && SkipRepeated(reader, length);
    }

    /// <summary>
    /// Advances while the reader's current byte is nonzero and returns true once it is zero. It
    /// fails only if an Advance fails before a zero is reached. Other validators reuse it as a scan
    /// to a zero terminator.
    /// </summary>
    private static bool CheckLengthVirtualKeyboardShow(BufferedStreamReader reader)
    {
        while (reader.CurrentByte != 0)
        {
            if (!reader.Advance())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Body length is width * height * 8. For example, width 2 and height 3 give 48 bytes.
    /// </summary>
    private static bool CheckLengthReturnICM(BufferedStreamReader reader)
    {
        byte width, height;
        bool isRead = reader.TryReadByte(out width);
        isRead = reader.TryReadByte(out height) & isRead;
        int length = width * height * 8;
        return isRead && SkipRepeated(reader, length);
    }

    /// <summary>
    /// A result byte of 66 is followed by exactly one more byte, which is consumed. Any other
    /// result ends the item.
    /// </summary>
    private static bool CheckLengthSC22PhotoResult(BufferedStreamReader reader)
    {
        byte result;
        bool isRead = reader.TryReadByte(out result);
        if (result == 66)
        {
            return reader.Advance();
        }
        return isRead;
    }

    private static bool CheckLengthSC22TrackDataResult(BufferedStreamReader reader)
    {
        byte type;
        if (!reader.TryReadByte(out type))
        {
            return false;
        }
        // Type values of 65 and above carry a one-byte length prefix, such as 65 followed by 3
        // then 3 body bytes. Lower types are scanned up to a zero byte instead.
        if (65 <= type)
        {
            byte length;
            return reader.TryReadByte(out length) && SkipRepeated(reader, length);
        }
        return CheckLengthVirtualKeyboardShow(reader);
    }

    /// <summary>
    /// Two leading bytes are skipped, then a 16-bit width and a 16-bit height are read, both low
    /// byte first.
    /// </summary>
    private static bool CheckLengthSC22DataCompare(BufferedStreamReader reader)
    {
        byte widthLow, widthHigh, heightLow, heightHigh;
        bool isRead = reader.Advance();
        isRead = reader.Advance() & isRead;
        isRead = reader.TryReadByte(out widthLow) & isRead;
        isRead = reader.TryReadByte(out widthHigh) & isRead;
        isRead = reader.TryReadByte(out heightLow) & isRead;
        isRead = reader.TryReadByte(out heightHigh) & isRead;
        // Example: width bytes 0x40, 0x01 (320) and height bytes 0x02, 0x00 (2) give 640 bytes.
        int length = (widthLow + widthHigh * 256) * (heightLow + heightHigh * 256);
        return isRead && SkipRepeated(reader, length);
    }

    /// <summary>
    /// Seven header bytes, where the last one selects how many trailing bytes or which bitmap form
    /// follows.
    /// </summary>
    private static bool CheckLength1ByteSize(BufferedStreamReader reader)
    {
        return CheckLengthByLastHeaderByte(reader, 7);
    }

    /// <summary>
    /// The first byte picks the layout: 69 gives an event status, 72 a short status, 76 a 4-byte
    /// header whose last byte selects the format, and anything else a 2-byte header holding a
    /// 16-bit size.
    /// </summary>
    private static bool CheckLengthICMStatusChange(BufferedStreamReader reader)
    {
        byte status;
        if (!reader.TryReadByte(out status))
        {
            return false;
        }
        switch (status)
        {
            case 69:
                return CheckLengthEventStatus(reader);
            case 72:
                return CheckLengthShortStatus(reader);
            case 76:
                return CheckLengthByLastHeaderByte(reader, 4);
            default:
                return CheckLengthHeaderWithSize(reader, 2);
        }
    }

    /// <summary>
    /// The size is always taken from the last two header bytes, so headerLength must be at least 2.
    /// A header cut short yields the empty array from ReadBytes and returns false.
    /// </summary>
    private static bool CheckLengthHeaderWithSize(BufferedStreamReader reader, int headerLength)
    {
        byte[] header = ReadBytes(reader, headerLength);
        if (header.Length < headerLength)
        {
            return false;
        }
        // Example: with headerLength 3 and header bytes [x, 0x05, 0x01], length is 5 + 256 = 261.
        int length = header[headerLength - 2] + (header[headerLength - 1] << 8);
        return SkipRepeated(reader, length);
    }

    /// <summary>
    /// The third header byte selects the body form: 8 or 9 is a record range, 49 is seven separated
    /// fields, 52 scans to a zero byte, and anything else uses the first two bytes as a size.
    /// </summary>
    private static bool CheckLengthEventStatus(BufferedStreamReader reader)
    {
        byte[] header = ReadBytes(reader, 3);
        if (header.Length < 3)
        {
            return false;
        }
        switch (header[2])
        {
            case 8:
            case 9:
                return CheckLengthRecordRange(reader);
            case 49:
                return SkipSeparatedFields(reader, 7);
            case 52:
                return CheckLengthVirtualKeyboardShow(reader);
            default:
                // The -1 accounts for the header's third byte, which is counted in the size. For
                // example, header[0] = 10 and header[1] = 0 leave 9 bytes to skip.
                int length = header[0] + header[1] * 256 - 1;
                return SkipRepeated(reader, length);
        }
    }

    /// <summary>
    /// Header bytes are a record size, a first index and a last index, and each index in that range
    /// carries its own record-count byte.
    /// </summary>
    private static bool CheckLengthRecordRange(BufferedStreamReader reader)
    {
        byte[] header = ReadBytes(reader, 3);
        if (header.Length < 3)
        {
            return false;
        }
        // Example: indices 2 through 5 give 4 groups. A group whose count byte is 3 with record
        // size 6 skips 18 bytes. If the last index is below the first, count is zero or negative
        // and nothing past the header is read.
        int count = header[2] - header[1] + 1;
        bool isRead = true;
        int index = 0;
        while (isRead && index < count)
        {
            byte recordCount;
            isRead = reader.TryReadByte(out recordCount);
            int length = recordCount * header[0];
            isRead = isRead && SkipRepeated(reader, length);
            index++;
        }
        return isRead && index == count;
    }

    /// <summary>
    /// After the 3-byte header, the body is 5 bytes when the third header byte is 48 and 2 bytes
    /// otherwise.
    /// </summary>
    private static bool CheckLengthShortStatus(BufferedStreamReader reader)
    {
        byte[] header = ReadBytes(reader, 3);
        if (header.Length < 3)
        {
            return false;
        }
        int length = header[2] == 48 ? 5 : 2;
        return SkipRepeated(reader, length);
    }

    /// <summary>
    /// Reads headerLength bytes and switches on the last one. Known formats skip a fixed 2, 3 or 4
    /// bytes or go to CheckLengthBitmap, and unknown formats accept with nothing more consumed.
    /// </summary>
    private static bool CheckLengthByLastHeaderByte(BufferedStreamReader reader, int headerLength)
    {
        byte[] header = ReadBytes(reader, headerLength);
        if (header.Length < headerLength)
        {
            return false;
        }
        byte format = header[headerLength - 1];
        switch (format)
        {
            case 49:
            case 64:
            case 66:
            case 80:
            case 82:
                return SkipRepeated(reader, 2);
            case 65:
            case 81:
                return SkipRepeated(reader, 3);
            case 69:
            case 85:
                return SkipRepeated(reader, 4);
            case 67:
            case 68:
            case 83:
            case 84:
            case 112:
            case 113:
                return CheckLengthBitmap(reader, format);
            default:
                return true;
        }
    }

    /// <summary>
    /// Reads an 8-byte bitmap header. Bytes 4–5 and 6–7 hold two 16-bit dimensions, and byte 3 is a
    /// repeat factor used by the non-112/113 formats.
    /// </summary>
    private static bool CheckLengthBitmap(BufferedStreamReader reader, int format)
    {
        byte[] header = ReadBytes(reader, 8);
        if (header.Length < 8)
        {
            return false;
        }
        int length;
        switch (format)
        {
            case 67:
            case 83:
            case 112:
                // Row-packed form: the first dimension is rounded up to whole bytes. Example: 10
                // and 3 give (10 + 7) / 8 = 2, times 3 = 6 bytes.
                length = (header[4] + header[5] * 256 + 7) / 8 * (header[6] + header[7] * 256);
                break;
            case 68:
            case 84:
            case 113:
                // Column-packed form: the second dimension is rounded up instead. Example: 3 and
                // 10 give 3 * 2 = 6 bytes.
                length = (header[4] + header[5] * 256) * ((header[6] + header[7] * 256 + 7) / 8);
                break;
            default:
                return true;
        }
        if (format == 112 || format == 113)
        {
            return SkipRepeated(reader, length);
        }
        // Formats other than 112 and 113 add one byte per plane and repeat it header[3] times.
        // Example: length 6 with header[3] = 2 skips 14 bytes.
        return SkipRepeated(reader, (length + 1) * header[3]);
    }

    /// <summary>
    /// A count byte is followed by that many bitmaps, and checking stops at the first bitmap that
    /// fails.
    /// </summary>
    private static bool CheckLength2MandatoryBitmaps(BufferedStreamReader reader)
    {
        byte count;
        bool isRead = reader.TryReadByte(out count);
        // A failed count read leaves count at zero, so the loop is skipped and false is returned.
        for (int i = 0; i < count; i++)
        {
            isRead = CheckLengthMandatoryBitmap(reader) & isRead;
            if (!isRead)
            {
                return false;
            }
        }
        return isRead;
    }

    /// <summary>
    /// One skipped byte, then a 16-bit width and a 16-bit height.
    /// </summary>
    private static bool CheckLengthMandatoryBitmap(BufferedStreamReader reader)
    {
        byte widthLow, widthHigh, heightLow, heightHigh;
        bool isRead = reader.Advance();
        isRead = reader.TryReadByte(out widthLow) & isRead;
        isRead = reader.TryReadByte(out widthHigh) & isRead;
        isRead = reader.TryReadByte(out heightLow) & isRead;
        isRead = reader.TryReadByte(out heightHigh) & isRead;
        // Example: width 2 and height 3 give 2 * 3 * 8 = 48 bytes.
        int length = (widthLow + widthHigh * 256) * (heightLow + heightHigh * 256) * 8;
        return isRead && SkipRepeated(reader, length);
    }

    /// <summary>
    /// Each listed code byte fixes the body length. Unlisted codes are rejected with false rather
    /// than skipped.
    /// </summary>
    private static bool CheckLengthByCommandCode(BufferedStreamReader reader)
    {
        byte code;
        if (!reader.TryReadByte(out code))
        {
            return false;
        }
        int length;
        switch (code)
        {
            case 1:
            case 2:
                length = 2;
                break;
            case 3:
                length = 5;
                break;
            case 7:
                length = 1;
                break;
            case 8:
                length = 7;
                break;
            default:
                return false;
        }
        return SkipRepeated(reader, length);
    }

    /// <summary>
    /// Layout is a type byte, 5 skipped bytes and a 16-bit length. All of these are consumed
    /// whatever the type.
    /// </summary>
    private static bool CheckLengthErrorMessage(BufferedStreamReader reader)
    {
        byte type;
        bool isRead = reader.TryReadByte(out type);
        isRead = SkipRepeated(reader, 5) & isRead;
        byte lengthLow;
        isRead = reader.TryReadByte(out lengthLow) & isRead;
        byte lengthHigh;
        isRead = reader.TryReadByte(out lengthHigh) & isRead;
        // Only type 1 carries a body of the stated length. For example, length bytes 0x20, 0x00
        // skip 32 more bytes.
        if (type != 1)
        {
            return isRead;
        }
        int length = lengthLow + lengthHigh * 256;
        isRead = SkipRepeated(reader, length) & isRead;
        return isRead;
    }

    /// <summary>
    /// Type 0 or 2 skips 2 bytes, type 1 skips 6, and type 59 reads five separated fields.
    /// </summary>
    private static bool CheckLength1Byte(BufferedStreamReader reader)
    {
        byte type;
        bool isRead = reader.TryReadByte(out type);
        switch (type)
        {
            case 0:
            case 2:
                return isRead && SkipRepeated(reader, 2);
            case 1:
                return isRead && SkipRepeated(reader, 6);
            case 59:
                return isRead && SkipSeparatedFields(reader, 5);
            default:
                return true;
        }
    }

    /// <summary>
    /// Consumes bytes one at a time until fieldCount bytes equal to 59 have been seen. The matching
    /// bytes themselves are consumed.
    /// </summary>
    private static bool SkipSeparatedFields(BufferedStreamReader reader, int fieldCount)
    {
        bool isRead = true;
        int separatorCount = 0;
        while (isRead && separatorCount < fieldCount)
        {
            byte value;
            isRead = reader.TryReadByte(out value);
            if (value == 59)
            {
                separatorCount++;
            }
        }
        return isRead;
    }

    /// <summary>
    /// Returns either the full count of bytes or an empty array. Callers test the result's length
    /// against the size they asked for to detect a short read. A count of zero returns an empty
    /// buffer, which passes that test.
    /// </summary>
    private static byte[] ReadBytes(BufferedStreamReader reader, int count)
    {
        byte[] buffer = new byte[count];
        bool isRead = true;
        int index = 0;
        for (; isRead && index < count; index++)
        {
            isRead = reader.TryReadByte(out buffer[index]);
        }
        // After a full read the loop leaves index equal to count, so this holds only when every
        // byte was read.
        if (isRead && index >= count)
        {
            return buffer;
        }
        return Array.Empty<byte>();
    }
}
