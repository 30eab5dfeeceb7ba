/*
 * Holds editable activity monitoring settings for one channel and exposes them for WPF binding.
 * The zone editor view reads and writes ZonesList, reports added and deleted zones through
 * OnAddNewZoneAction and RemoveZone, and sets SelectedIndex. The InactiveHours, InactiveMinutes
 * and InactiveSeconds properties then read and rewrite the inactive time of the zone at that
 * index. Changes raise PropertyChanged for every affected property name so bound controls re-read
 * them. The Min and Max properties give fixed ranges for the three time fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xaml;
using ActivityMonitoring.Common;
using Gardalor.Common;
using Gardalor.GUI.Reports;
using System.Collections.ObjectModel;


namespace ActivityMonitoring.GUI
{
    public class AnalystSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public AnalystSettingsViewModel(ActivityMonitoringSettings settings, Guid channelId)
        {
            // A null argument is replaced by the default settings. Otherwise a new settings object
            // is built from the given one, and all edits go to this instance.
            this.settings = (settings == null ? ActivityMonitoringSettings.DefaultSettings() : new ActivityMonitoringSettings(settings));
            this.channelId = channelId;
        }

        public Guid ChannelId
        {
            get { return channelId; }
        }

        public ActivityMonitoringSettings GetSettings()
        {
            // послать сообщение для нового положения мусора
            // посылка необходима для того, чтобы обновить элименты на 
            // странице
            OnPropertyChanged("ZonesList");
            return settings;
        }

        public void OnAddNewZoneAction(GUISDK.ZoneBase newZoneBase)
        {
            // A new zone takes the inactive time of the last zone in the list, or the default
            // inactive time when the list is empty.
            TimeSpan timeSpan = this.settings.MonitoringZones.Count > 0
                ? this.settings.MonitoringZones[this.settings.MonitoringZones.Count - 1].InactiveTime
                : MonitoringZone.DefaultInactiveTime;
            // The name gets the position the zone will take, formatted with the invariant culture.
            // For example, with two zones already present the new one is numbered 3.
            MonitoringZone newMonitoringZone = new MonitoringZone
                                                   {
                                                       Id = newZoneBase.Id,
                                                       InactiveTime = timeSpan,
                                                       Name = Localization.Strings.BrirarelSDK.ZoneDefaultName + " " + (this.settings.MonitoringZones.Count + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                   };
            this.settings.MonitoringZones.Add(newMonitoringZone);
            OnPropertyChanged("ZonesList");
        }

        public void RemoveZone(Guid id)
        {
            // Only the first zone with a matching id is removed. The break stops the Where
            // enumeration right after the list changes, so it is never advanced over the modified
            // list. An unknown id removes nothing but still raises the change.
            foreach (MonitoringZone item in settings.MonitoringZones.Where(x => x.Id.Equals(id)))
            {
                settings.MonitoringZones.Remove(item);
                break;
            }
            OnPropertyChanged("ZonesList");
        }


        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                // Setting the same index does nothing. A new index re-raises the zone list and all
                // three time fields so bound controls show the newly selected zone.
                if (this.selectedIndex != value)
                {
                    this.selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                    OnPropertyChanged("ZonesList");
                    OnPropertyChanged("InactiveHours");
                    OnPropertyChanged("InactiveMinutes");
                    OnPropertyChanged("InactiveSeconds");
                }
            }
        }

        public ObservableCollection<GUISDK.ZoneBase> ZonesList
        {
            get
            {
                // Each read returns a new collection of the current zones, so the view sees
                // changes only through PropertyChanged notifications.
                ObservableCollection<GUISDK.ZoneBase> returnList = new ObservableCollection<GUISDK.ZoneBase>();
                foreach (MonitoringZone monitoringZone in this.settings.MonitoringZones)
                    returnList.Add(monitoringZone);
                return returnList;
            }

            set
            {
                // Only Name and Map are copied back onto zones with matching ids. Incoming zones
                // with no match are ignored, no zones are added or removed here, and a null Map
                // leaves the existing map.
                foreach (GUISDK.ZoneBase item in value)
                {
                    foreach (MonitoringZone monitoringZone in this.settings.MonitoringZones)
                        if (monitoringZone.Id.Equals(item.Id))
                        {
                            monitoringZone.Name = item.Name;
                            if (item.Map != null)
                                monitoringZone.Map = item.Map;
                            break;
                        }
                }
                OnPropertyChanged("ZonesList");
            }
        }

        public int InactiveSeconds
        {
            // Each time field reads one component of the selected zone's InactiveTime, so
            // selectedIndex must point inside MonitoringZones.
            get { return this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Seconds; }
            set
            {
                // The TimeSpan is rebuilt from the other two current components and the new value,
                // and the constructor normalizes overflow. For example, 0:05:59 with seconds set
                // to 60 becomes 0:06:00, which is why all three fields are re-raised.
                this.settings.MonitoringZones[this.selectedIndex].InactiveTime =
                    new TimeSpan(
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Hours,
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Minutes,
                        value
                        );
                OnPropertyChanged("InactiveHours");
                OnPropertyChanged("InactiveMinutes");
                OnPropertyChanged("InactiveSeconds");
            }
        }

        /// <summary>
        /// The Min and Max pairs expose the constants below as ranges for the time fields: 0 to 7
        /// hours, and 0 to 59 minutes and seconds.
        /// </summary>
        public int MaxInactiveSeconds
        {
            get { return MaxSeconds; }
        }

        public int MinInactiveSeconds
        {
            get { return MinSeconds; }
        }

        public int InactiveMinutes
        {
            get
            {
                return this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Minutes;
            }
            set
            {
                this.settings.MonitoringZones[this.selectedIndex].InactiveTime =
                    new TimeSpan(
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Hours,
                        value,
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Seconds
                        );
                OnPropertyChanged("InactiveHours");
                OnPropertyChanged("InactiveMinutes");
                OnPropertyChanged("InactiveSeconds");
            }
        }

        public int MaxInactiveMinutes
        {
            get { return MaxMinutes; }
        }

        public int MinInactiveMinutes
        {
            get { return MinMinutes; }
        }

        public int InactiveHours
        {
            get
            {
                return this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Hours;
            }
            set
            {
                this.settings.MonitoringZones[this.selectedIndex].InactiveTime =
                    new TimeSpan(
                        value,
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Minutes,
                        this.settings.MonitoringZones[this.selectedIndex].InactiveTime.Seconds
                        );
                OnPropertyChanged("InactiveHours");
                OnPropertyChanged("InactiveMinutes");
                OnPropertyChanged("InactiveSeconds");
            }
        }

        public int MaxInactiveHours
        {
            get { return MaxHours; }
        }
        public int MinInactiveHours
        {
            get { return MinHours; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string e)
        {
            // The event is raised only when a handler is attached.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            // The handler is read into a local first, the usual pattern that keeps an unsubscribe
            // between the check and the call from leaving a null delegate.
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(e));
        }

        // Private version of the analytic settings
        private readonly ActivityMonitoringSettings settings;
        /// <summary>
        /// ChannelId is passed to the zone editor when the view initializes it.
        /// </summary>
        private readonly Guid channelId;
        /// <summary>
        /// Index 0 selects the first zone until the view changes it.
        /// </summary>
        private int selectedIndex = 0;

        private const int MaxSeconds = 59;
        private const int MinSeconds = 0;
        private const int MaxMinutes = 59;
        private const int MinMinutes = 0;
        private const int MaxHours = 7;
        private const int MinHours = 0;
    }
}
