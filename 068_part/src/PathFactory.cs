using System.IO;
using System.Linq;

/// <summary>Names made fit for the file system.</summary>
internal static class PathFactory
{
    /// <summary>The name without the characters a file or folder name may not hold ("Gate 1: in" gives "Gate 1 in").</summary>
    public static string WithoutInvalidPath(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Where(c => !invalid.Contains(c)).ToArray());
    }
}
