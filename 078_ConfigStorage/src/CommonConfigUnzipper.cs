using System.IO;
using System.IO.Compression;
using Gardalor.Config;

/// <summary>
/// The configuration as the store hands it out whole: its serialized bytes, gzipped.
/// </summary>
internal static class CommonConfigUnzipper
{
    public static byte[] GetZippedConfig(CommonConfig config)
    {
        using (var zipped = new MemoryStream())
        {
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
            {
                var bytes = BinarySerializer.Serialize(config);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return zipped.ToArray();
        }
    }

    public static CommonConfig GetUnzippedConfig(byte[] zippedConfig)
    {
        using (var gzip = new GZipStream(new MemoryStream(zippedConfig), CompressionMode.Decompress))
        using (var bytes = new MemoryStream())
        {
            gzip.CopyTo(bytes);
            return BinarySerializer.Deserialize<CommonConfig>(bytes.ToArray());
        }
    }
}
