using System.Globalization;
using Localization.Xml;

namespace Localization
{
    /// <summary>
    /// The one localization entry point of the program: the Localization.Strings classes read their texts
    /// through Instance.Translate, at the moment they are read. The texts come from the language resources
    /// (Localization.Xml), the language from the provider.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private static readonly LocalizationManager _instance = new LocalizationManager(new XmlLocalizationProvider());

        private readonly ILocalizationProvider _localizationProvider;

        private LocalizationManager(ILocalizationProvider localizationProvider)
        {
            _localizationProvider = localizationProvider;
        }

        public static LocalizationManager Instance
        {
            get { return _instance; }
        }

        public ILocalizationProvider LocalizationProvider
        {
            get { return _localizationProvider; }
        }

        public CultureInfo CurrentLanguage
        {
            get { return _localizationProvider.CurrentLanguage; }
        }

        public string Translate(string key)
        {
            return _localizationProvider.Translate(key);
        }
    }
}
