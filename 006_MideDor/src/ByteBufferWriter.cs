using System.Text;
using Gardalor;

/// <summary>
/// Puts bytes into a pooled buffer and writes a buffer out as text, as the Pelco-D command encoder
/// (PtzCommandEncoder) fills its seven-byte packet and hands it to the DVR's XML request.
/// </summary>
public static class ByteBufferWriter
{
    /// <summary>Copies data into buffer from index on.</summary>
    public static void InsertDataAt(IReferencedBytes buffer, byte[] data, int index)
    {
        for (int i = 0; i < data.Length; i++)
            buffer[index + i] = data[i];
    }

    /// <summary>The buffer's bytes as upper-case hex digits, two a byte, no separators (the request's Code attribute).</summary>
    public static string ConvertToString(IReferencedBytes buffer)
    {
        var text = new StringBuilder(buffer.Length * 2);
        for (int i = 0; i < buffer.Length; i++)
            text.Append(buffer[i].ToString("X2"));
        return text.ToString();
    }
}
