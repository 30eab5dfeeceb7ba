/*
 * Parses the header of one RTP packet that occupies a range of a caller's byte array, checking
 * each section's size against the range before reading it. The constructor decodes the version,
 * padding, extension and CSRC-count bits of the first byte, then the fixed fields, the CSRC list
 * and any header extension. From these it derives where the payload starts and how long it is.
 * Data keeps the caller's array itself, so PayloadOffset is an index into that whole array, not
 * into the packet range.
 */
using System;

/// <summary>
/// https://en.wikipedia.org/wiki/Real-time_Transport_Protocol#Packet_header
/// https://www.ietf.org/rfc/rfc3550.txt
/// </summary>
public class RtpPacket6
{
    public readonly bool HasExtension;
    public readonly bool HasPadding;
    public readonly byte Version = 2;
    public bool Marker;
    public readonly ushort SequenceNumber;
    public readonly uint Timestamp;
    public readonly uint Ssrc;
    public readonly uint[] Csrcs;
    public readonly byte PaddingLength;
    public readonly byte[] Data;
    public readonly int PayloadOffset; 
    public readonly int PayloadLength;
    public readonly int ExtensionProfile;
    public readonly int ExtensionLength;
    public readonly byte[] ExtensionHeaderBytes;
    // 006's Caldabex interleaved reader's (gardalor.cs) name of the extension's bytes.
    public byte[] ssfChanelID { get { return ExtensionHeaderBytes; } }
    public readonly byte CsrcCount;
    public readonly byte PayloadType = 96;
     
    /// <summary>
    /// Starts as the fixed 12-byte header size. The constructor adds 4 per CSRC, and 4 plus the
    /// extension body when an extension is present.
    /// </summary>
    public readonly int HeaderLength = 12;

    public bool NeedsRecheck;
       
    public RtpPacket6(byte[] bytes, int start, int length)
    {
        Data = bytes;
        // Rejects ranges shorter than the fixed header or running past the array end; comparing
        // start with Data.Length - length avoids computing start + length.
        if (Data == null || length < 12 || start < 0 || start > Data.Length - length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        Version = (byte)(Data[start] >> 6);
        if ((Data[start] & 0x20) == 0x20)
        {
            HasPadding = true;
        }
       
        if(HasPadding)
        {
            // With padding, the packet's last byte holds the padding count, which is checked
            // against the bytes left only after the full header size is known.
            PaddingLength = Data[start + length - 1];
        }

        if ((Data[start] & 0x10) == 0x10)
        {
            HasExtension = true;
        }
         
        CsrcCount = (byte)(Data[start] & 0xF);
        HeaderLength = 12 + 4 * CsrcCount;
        if (HeaderLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        if (HasExtension)
        {
            if (HeaderLength + 4 > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            ExtensionProfile = (Data[start + HeaderLength] << 8) | Data[start + HeaderLength + 1];
            // The length field counts 32-bit words, so a value of 3 means 12 extension bytes after
            // the 4-byte profile-and-length prefix.
            ExtensionLength = 4 * ((Data[start + HeaderLength + 2] << 8) | Data[start + HeaderLength + 3]);
            if (ExtensionLength > length - HeaderLength - 4)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            ExtensionHeaderBytes = new byte[ExtensionLength];
            System.Buffer.BlockCopy(Data, start + HeaderLength + 2 + 2, ExtensionHeaderBytes, 0, ExtensionLength);
            HeaderLength += 4 + ExtensionLength;
        }

        if ((Data[start + 1] >> 7) == 1)
        {
            Marker = true;
        }

        //The type of data being sent by the RTP packet
        PayloadType = (byte)(Data[start + 1] & 0x7F);
        SequenceNumber = (ushort)(Data[start + 2] << 8 | Data[start + 3]);
        Timestamp = (uint)Data[start + 4] << 24 | (uint)Data[start + 5] << 16 | (uint)Data[start + 6] << 8 | Data[start + 7];
        Ssrc = (uint)Data[start + 8] << 24 | (uint)Data[start + 9] << 16 | (uint)Data[start + 10] << 8 | Data[start + 11];
        Csrcs = new uint[CsrcCount];

        for (int i = 0; i < CsrcCount; i++)
        {
            Csrcs[i] = (uint)Data[start + 12 + 4 * i] << 24 | (uint)Data[start + 13 + 4 * i] << 16 | (uint)Data[start + 14 + 4 * i] << 8 | Data[start + 15 + 4 * i];
        }

        if (PaddingLength > length - HeaderLength)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        PayloadOffset = start + HeaderLength;
        // Example: start 0, length 100, no CSRCs, an extension length word of 1 and padding 2 give
        // HeaderLength 12 + 4 + 4 = 20, PayloadOffset 20 and PayloadLength 78.
        PayloadLength = length - HeaderLength - PaddingLength;
        NeedsRecheck = false;
    }
}
