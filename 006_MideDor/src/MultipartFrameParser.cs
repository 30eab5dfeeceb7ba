using System;
using System.IO;
using System.Text;

/// <summary>
/// The multipart reader HexMpeg4Source reads the TrendNet MPEG-4 stream with: MultipartFrameReader6's parts, and the
/// part header "Userdata0" (the hex text of the stream's configuration), read as the out MultipartHeaderReader
/// (CameraStreaming/MelnonexAudioProvider.cs) reads it.
/// </summary>
public class MultipartFrameParser : MultipartFrameReader6
{
    public string Userdata0 { get; private set; }

    public MultipartFrameParser(Stream stream) : base(stream)
    {
    }

    protected override bool ParseHeader()
    {
        int start = FrameStart;
        bool headerFound = base.ParseHeader();
        if (headerFound)
        {
            string header = Encoding.ASCII.GetString(Buffer, start, FrameStart - start);
            foreach (string line in header.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.StartsWith("Userdata0", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length > 1)
                    {
                        Userdata0 = parts[1].Trim();
                    }
                }
            }
        }
        return headerFound;
    }
}
