using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using AutoVPRSPlugin;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    /// <summary>
    /// The recognition part of the Vit settings window (VitSettingsVm): the plate sizes, the analysed zones and the
    /// countries with their templates, read from the channel's settings and written back into them, as the older
    /// VitSettingsEditor window does.
    /// </summary>
    internal class RecognitionSettingsVm : BaseViewModel
    {
        private readonly ChannelSettings _channelSettings;

        public RecognitionSettingsVm(ISettingsHost settingsHost, Guid channelId, IPluginClientToolSet toolSet, ChannelSettings channelSettings)
        {
            _channelSettings = channelSettings;
            PlateMinWidth = channelSettings.PlateMinSize;
            PlateMaxWidth = channelSettings.PlateMaxSize;
            FrameAnalysisZones = new List<Rect>(channelSettings.FrameAnalisedZones ?? new List<Rect>());
        }

        /// <summary>Raised when settings imported from a file replace the edited ones (the window then closes).</summary>
        public event Action SettingsImported;

        public double PlateMinWidth
        {
            get => NotifyPropertyGet(() => PlateMinWidth);
            set => NotifyPropertySet(() => PlateMinWidth, value);
        }

        public double PlateMaxWidth
        {
            get => NotifyPropertyGet(() => PlateMaxWidth);
            set => NotifyPropertySet(() => PlateMaxWidth, value);
        }

        public List<Rect> FrameAnalysisZones
        {
            get => NotifyPropertyGet(() => FrameAnalysisZones);
            set => NotifyPropertySet(() => FrameAnalysisZones, value);
        }

        /// <summary>Null until the server's countries are known (UpdateCountriesFromParser).</summary>
        public TemplatesSettingsVm TemplatesSettingsVm
        {
            get => NotifyPropertyGet(() => TemplatesSettingsVm);
            set => NotifyPropertySet(() => TemplatesSettingsVm, value);
        }

        /// <summary>
        /// The countries the server's engine allows, checked as saved: the channel's own countries once either side has
        /// switched to the ones set in this window, else the server's (as VitSettingsEditor chooses).
        /// </summary>
        public void UpdateCountriesFromParser(SettingsWithAllowedCountries settings)
        {
            ChannelSettings serverSettings = settings.ChannelSettings;
            List<AutoVPRSCountry> checkedCountries =
                !_channelSettings.UseConfCountrySettings && serverSettings != null && !serverSettings.UseConfCountrySettings
                    ? serverSettings.AutoVPRSCountries
                    : _channelSettings.AutoVPRSCountries;
            checkedCountries = checkedCountries ?? new List<AutoVPRSCountry>();
            var templates = new TemplatesSettingsVm(checkedCountries);
            templates.UpdateCountriesFromParser(settings.AllAllowedCountries ?? new List<VitCountry>(), checkedCountries);
            TemplatesSettingsVm = templates;
        }

        /// <summary>Writes the sizes, zones and (once known) the checked countries into the settings.</summary>
        public void UpdateSettings(ref ChannelSettings settings)
        {
            settings.PlateMinSize = PlateMinWidth;
            settings.PlateMaxSize = PlateMaxWidth;
            settings.FrameAnalisedZones = new List<Rect>(FrameAnalysisZones);
            if (TemplatesSettingsVm == null)
            {
                settings.AutoVPRSCountries = _channelSettings.AutoVPRSCountries;
                settings.UsedCountries = _channelSettings.UsedCountries;
                settings.UseConfCountrySettings = _channelSettings.UseConfCountrySettings;
                return;
            }

            // As VitSettingsEditor saves them: the checked countries replace the used ones.
            settings.AutoVPRSCountries = TemplatesSettingsVm.GetCheckedCountriesWithTemplates();
            settings.UsedCountries = null;
            settings.UseConfCountrySettings = true;
        }
    }
}
