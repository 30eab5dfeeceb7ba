using System.IO;
using System.Runtime.Serialization;

namespace PlateRecognition.Client.Helpers
{
    /// <summary>Copies of settings through their data contract (091's LannoNiaClient hands the host such copies).</summary>
    internal static class SerializationHelper
    {
        public static T DataContractClone<T>(T source)
        {
            if (source == null)
                return default(T);
            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
