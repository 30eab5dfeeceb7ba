/*
 * Serializable read-only carrier for a SettingsWithAllowedCountries value and the IsLoadedKey and
 * IsInstalledSdk flags, all fixed by the constructor. OptionalField lets data without these fields
 * deserialize, leaving null and false.
 */
using System;
using System.Runtime.Serialization;
using AutoVPRSPlugin;

namespace PlateRecognition.Settings.Vit.Settings
{
	[Serializable]
    [GardalorSerializable]
    public class SettingsTranslationOutput
    {
        [OptionalField]
        private SettingsWithAllowedCountries _settings;

        [OptionalField]
        private bool _isLoadedKey;

        [OptionalField]
        private bool _isInstalledSdk;

        public SettingsTranslationOutput(SettingsWithAllowedCountries settings, bool isLoadedKey, bool isInstalledSdk)
        {
            _settings = settings;
            _isLoadedKey = isLoadedKey;
            _isInstalledSdk = isInstalledSdk;
        }

        public SettingsWithAllowedCountries Settings => _settings;

        public bool IsLoadedKey => _isLoadedKey;

        public bool IsInstalledSdk => _isInstalledSdk;
    }
}
