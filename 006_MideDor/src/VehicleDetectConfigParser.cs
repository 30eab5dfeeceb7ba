/*
 * Reads the picture directory from the vehicle detection configuration and drops its first two
 * path segments; if the directory has fewer than three slashes, it returns null.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

internal static class VehicleDetectConfigParser
{
    /// <summary>
    /// Unanchored and lazy, so the match starts at the first slash: "/mnt/pic/plates/" gives
    /// "plates/", which the detector then prefixes with a slash.
    /// </summary>
    private static readonly Regex RelativePathRegex =
        new Regex(@"\/.*?\/.*?\/(?<relativePath>.*)");

    public static string ExtractRelativePath(string response)
    {
        using (var stringReader = new StringReader(response))
        using (var xmlReader = new XmlTextReader(stringReader) { Namespaces = false, XmlResolver = null })
        {
            var serializer = new XmlSerializer(typeof(PictureStorageConfig));
            var config = (PictureStorageConfig)serializer.Deserialize(xmlReader);
            var directory = config.Dir;
            var match = RelativePathRegex.Match(directory);
            if (!match.Success)
            {
                return null;
            }
            var relativePath = match.Groups["relativePath"].Value;
            return relativePath;
        }
    }
}
