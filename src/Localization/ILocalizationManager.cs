namespace Localization
{
    /// <summary>
    /// What the plug-in host hands to plug-ins (IPluginHost.GetLocalizationManager): translation of a key
    /// into the text of the current language.
    /// </summary>
    public interface ILocalizationManager
    {
        /// <summary>
        /// Выполняет локализацию указанной строки по идентификатору.
        /// </summary>
        string Translate(string key);
    }
}
