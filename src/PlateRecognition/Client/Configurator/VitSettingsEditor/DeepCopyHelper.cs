using Gardalor;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    /// <summary>
    /// Deep copies for the Vit settings window's view models (TemplatesSettingsVm: the checked and the parsed countries),
    /// through 020's SettingsCloner (serializable objects). 111's global DeepCopyHelper copies a face client's settings.
    /// </summary>
    internal static class DeepCopyHelper
    {
        public static T DeepCopy<T>(T source)
        {
            return SettingsCloner.Clone<T>(source);
        }
    }
}
