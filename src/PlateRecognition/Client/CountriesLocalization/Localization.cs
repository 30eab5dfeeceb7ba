using Localization;

namespace PlateRecognition.Client.CountriesLocalization
{
    // The strings 091's countries panel (VitCountriesSettings.xaml) names as Localization.Localization (a namespace of its own: in
    // the namespace Localization the class would hide that namespace from files importing it).
    public static class Localization
    {
        public static string VitCountriesSettings { get { return LocalizationManager.Instance.Translate(@"Localization.VitCountriesSettings"); } }

        public static string AvailableCountries { get { return LocalizationManager.Instance.Translate(@"Localization.AvailableCountries"); } }

        public static string EnabledCountries { get { return LocalizationManager.Instance.Translate(@"Localization.EnabledCountries"); } }
    }
}
