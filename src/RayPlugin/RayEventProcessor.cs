/*
 * Connects the stored settings to live processing. ApplySettings gets an event source from
 * MonitorRegistry for the connection settings, subscribes to its processed-plates event and builds
 * a matcher over the catalog. The handler then raises one RayEvent for each record the matcher
 * resolves to a car. EditSettings shows the settings window on clones. It replaces the stored
 * settings only when the dialog is confirmed and the connection settings validate. Shutdown
 * disposes the event source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace RayPlugin
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Guid("F39F1719-6414-45E1-B034-986A5E690C7B")]
    [PluginHasSettings, PluginGUILocalizedName("Plugins.Integration.Ray.PluginName")]
    internal class RayEventProcessor : EventProcessor
    {
        /// <summary>
        /// Set only by ApplySettings, so the handler depends on ApplySettings having run with
        /// non-null settings.
        /// </summary>
        private IRayEventSource _mEventSource;
        private CarPlateMatcher _mInfoProvider;

        public override void ApplySettings(PluginSettings loadedSettings)
        {
            // With no general settings, nothing is created or subscribed, and Shutdown then has no
            // source to dispose.
            if (loadedSettings.generalSettings == null) return;

            RaySettings settings = (RaySettings)loadedSettings.generalSettings;

            _mEventSource = MonitorRegistry.Create(settings.ConnectionSettings);
            _mEventSource.PlatesProcessed += PlatesProcessedHandler;

            _mInfoProvider = new CarPlateMatcher(settings.CatalogSettings);
        }

        private void PlatesProcessedHandler(object sender, NewRecordsEventArgs e)
        {
            foreach (PlateRecord plateModel in e.Records)
            {
                Car carInfo;
                // A record with no matching catalog car produces no event.
                if (!_mInfoProvider.TryFindCar(plateModel, out carInfo)) continue;

                // ReSharper disable once PossibleNullReferenceException
                GenerateEvent(new RayEvent(carInfo, plateModel), false);
            }
        }

        public override PluginSettings EditSettings(PluginSettings inputSettings)
        {
            // This mutates the caller's settings, so even a cancelled dialog returns them with a
            // default RaySettings in place.
            if (inputSettings.generalSettings == null)
                inputSettings.generalSettings = new RaySettings();

            RaySettings rcs = (RaySettings)inputSettings.generalSettings;

            // The clones keep edits off the stored settings until they are accepted. The catalog
            // clone shares its list, but the view model only replaces the list and never edits it.
            ConnectionSettings connectionSettings = (ConnectionSettings)rcs.ConnectionSettings.Clone();
            CatalogSettings catalogSettings = (CatalogSettings)rcs.CatalogSettings.Clone();

            SettingsWindowViewModel windowModel = new SettingsWindowViewModel(connectionSettings);
            CatalogSettingsViewModel window = new CatalogSettingsViewModel(catalogSettings);

            // The catalog control inside the window gets its own view model, while the window
            // binds to the connection view model.
            var settingsWindow = new RaySettingsWindow { DataContext = windowModel, catalogView = { DataContext = window } };
            // The window closes only when the window view model raises RequestClose.
            windowModel.RequestClose += (sender, args) => settingsWindow.Close();

            settingsWindow.ShowDialog();

            // Confirmation is read from the view model's DialogResult, not from ShowDialog's
            // return value.
            if (!windowModel.DialogResult)
                return inputSettings;

            RayConnectionSettingsValidator validator = new RayConnectionSettingsValidator();

            ConnectionSettings settingsToConfigure = windowModel.ConnectionSettings;
            // The catalog is saved only together with connection settings that pass validation.
            CatalogSettings catalogSettingsToConfigure = CatalogSettingsFactory.ToCatalogSettings(window.CatalogSettingsModel);
            
            IEnumerable<string> excuses;

            if (settingsToConfigure.Validate(validator, out excuses))
                inputSettings.generalSettings = new RaySettings(settingsToConfigure, catalogSettingsToConfigure);
            else
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (string excuse in excuses)
                    RayPluginDefinition.Logger.LogInfo(excuse);
            }

            return inputSettings;
        }

        public override void Shutdown()
        {
            _mEventSource?.Dispose();
        }
    }
}
