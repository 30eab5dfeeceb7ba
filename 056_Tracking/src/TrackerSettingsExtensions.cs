using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Gardalor.Analysis.TrackerNS;

/// <summary>Copies of the tracker's settings (the analyst keeps its own, apart from the ones it was handed).</summary>
public static class TrackerSettingsExtensions
{
    public static ChannelSettings Clone(this ChannelSettings settings)
    {
        return Copy(settings);
    }

    public static GeneralSettings Clone(this GeneralSettings settings)
    {
        return Copy(settings);
    }

    private static T Copy<T>(T value)
    {
        var formatter = new BinaryFormatter();
        using (var stream = new MemoryStream())
        {
            formatter.Serialize(stream, value);
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }
    }
}
