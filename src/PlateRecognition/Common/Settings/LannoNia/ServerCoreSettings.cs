/*
 * Serializable read-only bundle of engine parameters, default channel settings and the SDK
 * configuration file lines, each exposed through a getter. The constructor stores all three
 * references as given, without copying them and without null checks. Changes made through the
 * returned objects or array are therefore visible to every holder of this instance.
 */
using System;

namespace PlateRecognition.Common.Settings.LannoNia
{
    [Serializable]
    [GardalorSerializable]
    public class ServerCoreSettings
    {
        private readonly CommonCoreParameters _coreParameters;
        private readonly LannoNiaChannelSettings _channelDefaultSettings;
        private readonly string[] _settingsFileLines;

        /// <summary>
        /// Информация об окружении.
        /// </summary>
        public CommonCoreParameters CoreParameters => _coreParameters;

        /// <summary>
        /// Стандартные настройки канала.
        /// </summary>
        public LannoNiaChannelSettings ChannelDefaultSettings => _channelDefaultSettings;

        /// <summary>
        /// Строки конфигурационного файла SDK!
        /// </summary>
        public string[] SettingsFileLines => _settingsFileLines;

        public ServerCoreSettings(CommonCoreParameters coreParameters, LannoNiaChannelSettings channelDefaultSettings, string[] settingsFileLines)
        {
            _coreParameters = coreParameters;
            _channelDefaultSettings = channelDefaultSettings;
            _settingsFileLines = settingsFileLines;
        }
    }
}
