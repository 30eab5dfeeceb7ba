using System;
using AutoVPRSPlugin;

namespace PlateRecognition.Common.Settings.LannoNia
{
    /// <summary>
    /// Kept only so old serialized data still deserializes; do not use for new settings.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Obsolete("Не использовать! Оставлено для совместимости.")]
    public class LannoNiaGeneralSettings : GeneralSettings
    {
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> _checkedCountries;

        /// <summary>
        /// Выбранные страны и шаблоны к ним (циферно буквенное распознавание).
        /// <code>{ "страна" => [шаблоны] }</code><br/><br/>
        /// { "UZ" => [UZ_N01_06_01a123bc, ...], ...}  // ключом словаря является страна, а каждой стране соответствует список буквенно-числовых шаблонов.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> CheckedCountries
        {
            get => _checkedCountries;
            set => _checkedCountries = value;
        }

        /// <summary>
        /// Copies only connection fields; CheckedCountries is left untouched.
        /// </summary>
        public void UpdateFromGeneralSettings(GeneralSettings generalSettings)
        {
            IsDedicated = generalSettings.IsDedicated;
            Password = generalSettings.Password;
            User = generalSettings.User;
            Port = generalSettings.Port;
            IpAddress = generalSettings.IpAddress;
            Version = generalSettings.Version;
        }
    }
}
