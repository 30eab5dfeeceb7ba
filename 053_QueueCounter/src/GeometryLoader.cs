using System.IO;
using System.Windows.Media;

/// <summary>
/// The client's vector pictures, read from a resource file of lines "name=path markup" (WPF's path mini-language).
/// A picture the file lacks (or a missing file) is an empty geometry.
/// </summary>
public static class GeometryLoader
{
    public static StreamGeometry ReadVectorObject(string path, string name)
    {
        if (File.Exists(path))
        {
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim() == name)
                    return (StreamGeometry)Geometry.Parse(line.Substring(eq + 1).Trim());
            }
        }
        return new StreamGeometry();
    }
}
