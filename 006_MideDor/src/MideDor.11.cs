/// <summary>
/// Decodes a frame header at offset c of a byte array: two little-endian words, a channel, flags
/// and a big-endian 24-bit payload size, so the array needs at least c + 51 bytes.
/// </summary>
public class FrameHeader {
    public readonly int FirstWord = 0;
    public readonly int SecondWord = 0;
    public readonly int PayloadSize = 0;
    public readonly byte Flags = 0;
    public readonly int EndOffset = 0;
    public readonly byte Channel = 0;
    public FrameHeader(byte[] b, int c, int e) {
        FirstWord = b[c + 0] + b[c + 1] * 256 + b[c + 2] * 256 * 256 + b[c + 3] * 256 * 256 * 256;
        SecondWord = b[c + 4] + b[c + 5] * 256 + b[c + 6] * 256 * 256 + b[c + 7] * 256 * 256 * 256;
        // Big-endian, so bytes 0, 1, 0 give 256.
        PayloadSize = b[c + 48] * 256 * 256 + b[c + 49] * 256 + b[c + 50];
        Flags = b[c + 44];
        // Relative to c, so a 256-byte payload gives 326.
        EndOffset = PayloadSize + HeaderSize;
        Channel = b[c + 40];
    }
    /// <summary>
    /// Totals 70 bytes.
    /// </summary>
    public static readonly int HeaderSize = 8 + 8 + 32 + 16 + 6;
    public static readonly int PayloadMask = 256 * 2 - 1;
    public static readonly byte[] PayloadMaskBytes = new byte[] { 0xFF, 1, 0, 0 };
}
/// <summary>
/// Each instance gets its own new default arrays.
/// </summary>
public class StreamConfig {
    public MideDor.DevCon.GarvoLix.Video.GarvoLixStreamType StreamType;
    public MideDor.DevCon.GarvoLix.Video.AudioCodecType AudioCodec;
    public byte[] DefaultConfig = new byte[] { 0x01, 2 };
    public byte[] AudioConfig = new byte[] { 0x00 };
}
