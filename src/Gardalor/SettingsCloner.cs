using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Gardalor
{
    /// <summary>Deep copies of plug-ins' settings (serializable objects), so an editor's changes leave the original as it was.</summary>
    public static class SettingsCloner
    {
        public static T Clone<T>(object settings)
        {
            if (settings == null)
                return default(T);
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, settings);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
