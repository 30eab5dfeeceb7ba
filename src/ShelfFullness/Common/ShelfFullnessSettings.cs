/*
 * Holds the list of detection zones. Both constructors keep a reference to the given list, so the
 * copying constructor shares the source's list and a change through either shows in both.
 * DefaultSettings starts with an empty list.
 */
using System;
using System.Collections.Generic;
using Gardalor;

namespace ShelfFullness.Common
{
    [Serializable, GardalorSerializable]
    public class ShelfFullnessSettings
    {
        private readonly List<ShelfFullnessZone> _detectionZones;

        public ShelfFullnessSettings(List<ShelfFullnessZone> zones)
        {
            _detectionZones = zones;
        }

        public ShelfFullnessSettings(ShelfFullnessSettings settings)
        {
            _detectionZones = settings.DetectionZones;
        }

        public List<ShelfFullnessZone> DetectionZones => _detectionZones;

        public static ShelfFullnessSettings DefaultSettings()
        {
          var defaultZones = new List<ShelfFullnessZone>();
          return new ShelfFullnessSettings(defaultZones);
        }
    }
}
