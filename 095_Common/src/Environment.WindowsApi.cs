using System;
using System.IO;

internal class PlatformCompatibility : CompatibilityBase
{
    /// <summary>
    /// Creates a windowed reader over the stream
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="windowSize"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public IStreamReader CreateStreamReader(Stream stream, int windowSize = 5, int offset = 0)
    {
        return new WindowedStreamWriter(stream, windowSize, offset);
    }

    /// <summary>
    /// Check OS version is Windows 8 (6.2) or later
    /// </summary>
    /// <returns>True: Windows 8 or later</returns>
    public bool IsWindows8OrGreater()
    {
        Version osVersion = System.Environment.OSVersion.Version;
        var vistaVersion = new Version("6.2");
        if (osVersion >= vistaVersion)
            return true;
        return false;
    }
}
