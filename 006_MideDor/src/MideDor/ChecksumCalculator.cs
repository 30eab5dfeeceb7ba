using System;
using System.IO;

/// <summary>
/// Gathers the parts of one frame of a DVRIP stream (VideoStreamProtocols.cs) until the next frame begins; the
/// constructor's number is the buffer's first size in kilobytes (nothing fixes its unit).
/// </summary>
public class ChecksumCalculator
{
    private readonly MemoryStream buffer;

    public ChecksumCalculator(int initialKilobytes)
    {
        buffer = new MemoryStream(initialKilobytes * 1024);
    }

    public void AddToFrame(byte[] data, int offset, int count)
    {
        if (count > 0) { buffer.Write(data, offset, count); }
    }

    /// <summary>The gathered bytes; the buffer starts empty for the next frame.</summary>
    public byte[] GetTmpBuf()
    {
        byte[] result = buffer.ToArray();
        Clear();
        return result;
    }

    public void Clear()
    {
        buffer.SetLength(0);
    }
}
