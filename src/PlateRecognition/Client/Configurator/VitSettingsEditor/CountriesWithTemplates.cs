using System.Collections.ObjectModel;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    /// <summary>
    /// Страна со списками доступных и используемых шаблонов
    /// </summary>
    class CountriesWithTemplates
    {
        public AutoVPRSPlugin.VitCountry Country { get; set; }
        public ObservableCollection<AutoTemplate> AutoTemplate { get; set; }
        public ObservableCollection<AutoTemplate> UsedAutoTemplate { get; set; }
    }
}
