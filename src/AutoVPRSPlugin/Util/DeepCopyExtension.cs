using Gardalor;

namespace AutoVPRSPlugin.Util
{
    /// <summary>A deep copy of a plug-in's settings object (091's VitClient hands the host one), through 020's SettingsCloner.</summary>
    public static class DeepCopyExtension
    {
        public static object DeepOriginalCopy(object source)
        {
            return SettingsCloner.Clone<object>(source);
        }
    }
}
