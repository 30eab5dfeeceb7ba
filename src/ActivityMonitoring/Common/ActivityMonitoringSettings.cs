/*
 * Holds the plugin's list of monitoring zones in a serializable settings class. Instances come
 * from DefaultSettings, which makes one default zone, or from the copy constructor, which builds
 * new MonitoringZone objects with the same map, name, inactive time and id, so the copy's list can
 * change without touching the source list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Gardalor.Action_;

// ReSharper disable once CheckNamespace
namespace ActivityMonitoring.Common
{
    [Serializable, GardalorSerializable]
    public class ActivityMonitoringSettings : IActivityMonitoringPluginSettings
    {
        /// <summary>
        /// Used by DefaultSettings; it leaves the zone list null.
        /// </summary>
        private ActivityMonitoringSettings()
        {
        }

        public List<MonitoringZone> MonitoringZones
        {
            get => _monitoringZones;
            set => _monitoringZones = value;
        }

        public List<Guid> MonitoringZoneIds
        {
            // A new list is built on each read, so changing it does not change the settings.
            get => MonitoringZones.Select(zone => zone.Id).ToList();
        }

        public ActivityMonitoringSettings(ActivityMonitoringSettings oldSettings)
        {
            // A null source falls back to the defaults, so the copy gets one default zone.
            if (oldSettings == null)
                oldSettings = DefaultSettings();

            _monitoringZones = new List<MonitoringZone>();
            foreach (var monitoringZone in oldSettings.MonitoringZones)
            {
                _monitoringZones.Add(new MonitoringZone(monitoringZone.Map, monitoringZone.Name,
                    monitoringZone.InactiveTime)
                {
                    Id = monitoringZone.Id
                });
            }
        }

        public static ActivityMonitoringSettings DefaultSettings()
        {
            return new ActivityMonitoringSettings()
            {
                _monitoringZones = new List<MonitoringZone>() {new MonitoringZone()}
            };
        }

        private List<MonitoringZone> _monitoringZones;
    }
}
