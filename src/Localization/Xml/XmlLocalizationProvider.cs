using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Localization.Xml
{
    /// <summary>
    /// Reads the language resources (LocalizationXmlFile, embedded as "Localization.Languages.*.xml")
    /// once, and follows the user interface culture of the calling thread: its language when a resource
    /// holds it, else the same language of another country, else English.
    /// </summary>
    public class XmlLocalizationProvider : ILocalizationProvider
    {
        private const string ResourcePrefix = "Localization.Languages.";
        private static readonly CultureInfo DefaultLanguage = new CultureInfo("en-US");

        private readonly Dictionary<CultureInfo, IDictionary<string, string>> _maps = new Dictionary<CultureInfo, IDictionary<string, string>>();

        public XmlLocalizationProvider()
        {
            Assembly assembly = typeof(XmlLocalizationProvider).Assembly;
            XmlSerializer serializer = new XmlSerializer(typeof(LocalizationXmlFile));
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(".xml")))
            {
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    LocalizationXmlFile file = (LocalizationXmlFile)serializer.Deserialize(stream);
                    _maps[new CultureInfo(file.Language)] = file.Strings.ToDictionary(s => s.Key, s => s.Text);
                }
            }
        }

        public IEnumerable<CultureInfo> AvailableLanguages
        {
            get { return _maps.Keys; }
        }

        public CultureInfo CurrentLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                return _maps.Keys.FirstOrDefault(l => l.Name == culture.Name)
                    ?? _maps.Keys.FirstOrDefault(l => l.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName)
                    ?? DefaultLanguage;
            }
        }

        public bool IsCurrentLanguageRussian
        {
            get { return CurrentLanguage.TwoLetterISOLanguageName == "ru"; }
        }

        public IDictionary<string, string> GetLanguageLocalizationMap(CultureInfo language)
        {
            IDictionary<string, string> map;
            return _maps.TryGetValue(language, out map) ? map : new Dictionary<string, string>();
        }

        /// <summary>
        /// A key the current language does not hold comes back as it is.
        /// </summary>
        public string Translate(string key)
        {
            string translation;
            return GetLanguageLocalizationMap(CurrentLanguage).TryGetValue(key, out translation) ? translation : key;
        }
    }
}
