/*
 * Groups one channel's blur zones with its blur level. GetDefaultSettings gives a single zone
 * through (0,0) and (1,1) at Medium, and the copying constructor shares the source's zone list
 * instead of duplicating it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Localization;

namespace MotionBlur.Common
{
    /// <summary>
    /// Настройки для конкретного канала
    /// </summary>
    [Serializable]
    [System.AlarusSerializable]
    public class ChannelSpecificSettings
    {
        readonly List<BlurZone> _blurZones;

        public ChannelSpecificSettings(List<BlurZone> zones, BlurOptions blurOptions)
        {
            // Stored without copying, so later changes the caller makes to this list show up here.
            _blurZones = zones;
            BlurOptions = blurOptions;
        }

        public ChannelSpecificSettings(ChannelSpecificSettings settings)
        {
            // Both settings objects now hold the same list, so a zone added through one appears in
            // the other.
            _blurZones = settings.BlurZones;
            BlurOptions = settings.BlurOptions;
        }

        /// <summary>
        /// Зоны размытия
        /// </summary>
        public List<BlurZone> BlurZones
        {
            get
            {
                return _blurZones;
            }
        }

        /// <summary>
        /// Уровень размытия
        /// </summary>
        public BlurOptions BlurOptions { get; }

        /// <summary>
        /// Получить настройки по умолчанию
        /// </summary>
        public static ChannelSpecificSettings GetDefaultSettings()
        {
            // The name is the localized default label followed by " 1".
            var zone = new BlurZone(Guid.NewGuid(),
                new[] { new Point(0, 0), new Point(1, 1) },
                $"{Localization.Strings.BrirarelSDK.ZoneDefaultName} 1");
            return new ChannelSpecificSettings(new List<BlurZone> { zone }, BlurOptions.Medium);
        }
    }
}
