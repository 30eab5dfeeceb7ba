/*
 * Old per-channel settings with only size rects and a zone. It is kept so that SettingsConverter
 * can deserialize old data and turn it into ChannelSpecificSettings. IsEmptySettings decides
 * between conversion and plain deserialization.
 */
using System;
using System.Windows;
using GUISDK;

namespace HardHatDetection.Common
{
    [Serializable]
    [Obsolete("Старые настройки 3.4, нужны для совместимости с 3.5")]
    [GardalorSerializable]
    class ObsoleteChannelSettings
    {
        public Rect MinObjectSize { get; }

        public Rect MaxObjectSize { get; }

        public ZoneBase Zone { get; }

        public ObsoleteChannelSettings(Rect minObjectSize, Rect maxObjectSize, ZoneBase zone)
        {
            MinObjectSize = minObjectSize;
            MaxObjectSize = maxObjectSize;
            Zone = zone;
        }

        /// <summary>
        /// Drops the alert rules and tracking flag, which this layout cannot hold.
        /// </summary>
        public ObsoleteChannelSettings(ChannelSpecificSettings from)
        {
            MinObjectSize = from.MinObjectSize;
            MaxObjectSize = from.MaxObjectSize;
            Zone = from.Zone;
        }

        public static ObsoleteChannelSettings GetDefaultSettings()
        {
            // Rects given as (x, y, width, height): min 0.08×0.2 at (0.1, 0.1), max 0.2×0.5 at
            // (0.3, 0.5).
            var minObjSize = new Rect(0.1f, 0.1f, 0.08f, 0.2f);
            var maxObjSize = new Rect(0.3f, 0.5f, 0.2f, 0.5f); 
            var zone = new ZoneBase();
            return new ObsoleteChannelSettings(minObjSize, maxObjSize, zone);
        }

        /// <summary>
        /// True only when both rects equal Rect(0,0,0,0) and Zone is null.
        /// </summary>
        public bool IsEmptySettings()
        {
            return MinObjectSize == new Rect(0, 0, 0, 0) && 
                   MaxObjectSize == new Rect(0, 0, 0, 0) &&
                   Zone == null;
        }
    }
}
