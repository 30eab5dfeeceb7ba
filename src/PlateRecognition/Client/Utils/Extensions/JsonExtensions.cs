using Newtonsoft.Json;

namespace PlateRecognition.Client.Utils.Extensions
{
    /// <summary>Deep copies through JSON (the LannoNia editor copies the server's default channel settings so).</summary>
    internal static class JsonExtensions
    {
        public static T CloneJson<T>(this object source)
        {
            if (source == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
