/*
 * Holds an editable settings object for one channel and exposes it to WPF bindings. The selected
 * zone index drives the hours, minutes and seconds properties, which read and write the
 * InactiveTime of the zone at that index, and -1 means no selection. Changing hours or minutes
 * recomputes the allowed minimum for seconds. It also raises the seconds to ten when the total
 * falls below ten. Zones are added and removed by Id, and every change to the list raises
 * ZonesList so the editor rereads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ActivityMonitoring.Common;
using GUISDK;
using Localization;

namespace ActivityMonitoring.Client.GUI
{
	public class AnalystSettingsViewModel : INotifyPropertyChanged
	{
		private const int MaxSeconds = 59;
		private const int MinHours = 0;

		private const int MaxMinutes = 59;
		private const int MinMinutes = 0;

		private const int MaxHours = 7;
		/// <summary>
		/// MinSeconds is both the lower bound for seconds in a zone shorter than a minute and the
		/// value shown when nothing is selected.
		/// </summary>
		private const int MinSeconds = 10;
		private readonly ActivityMonitoringSettings _settings;
		private readonly Guid _channelId;

		private int _selectedIndex;

		public AnalystSettingsViewModel(ActivityMonitoringSettings settings, Guid channelId)
		{
			// Works on a new instance built from the given settings, or on the defaults when null
			// is passed.
			_settings =
				settings == null
					? ActivityMonitoringSettings.DefaultSettings()
					: new ActivityMonitoringSettings(settings);
			_channelId = channelId;
		}

		public Guid ChannelId
		{
			get { return _channelId; }
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex == value)
					return;
				_selectedIndex = value;
				// The seconds minimum is recomputed for the newly selected zone before the
				// notifications, so bound controls read the new limit together with the new
				// values.
				UpdateMinInactiveSeconds();
				RaisePropertyChanged("SelectedIndex");
				RaisePropertyChanged("ZonesList");
				RaisePropertyChanged("InactiveHours");
				RaisePropertyChanged("InactiveMinutes");
				RaisePropertyChanged("InactiveSeconds");
			}
		}

		public ObservableCollection<ZoneBase> ZonesList
		{
			get
			{
				// Each get builds a fresh collection from the settings' zones, so bound targets
				// never receive the list the view model edits.
				var zones = new ObservableCollection<ZoneBase>();
				foreach (var monitoringZone in _settings.MonitoringZones)
					zones.Add(monitoringZone);
				return zones;
			}
			set
			{
				// Only the name and map of zones already stored, matched by Id, are updated.
				// Incoming zones with unknown Ids are ignored, no zone is removed here, and a null
				// Map keeps the stored map.
				foreach (var zone in value)
				foreach (var monitoringZone in _settings.MonitoringZones)
					if (monitoringZone.Id.Equals(zone.Id))
					{
						monitoringZone.Name = zone.Name;
						if (zone.Map != null)
							monitoringZone.Map = zone.Map;
						break;
					}

				RaisePropertyChanged("ZonesList");
			}
		}

		public int InactiveSeconds
		{
			get
			{
				return _selectedIndex == -1
					? MinSeconds
					: _settings.MonitoringZones[_selectedIndex].InactiveTime.Seconds;
			}
			set
			{
				var timeSpan = _settings.MonitoringZones[_selectedIndex].InactiveTime;
				var newTime = new TimeSpan(timeSpan.Hours, timeSpan.Minutes, value);
				_settings.MonitoringZones[_selectedIndex].InactiveTime = newTime;
				RaisePropertyChanged("InactiveSeconds");
			}
		}

		public int MaxInactiveSeconds
		{
			get { return MaxSeconds; }
		}

		private int _minInactiveSeconds = 0;
		public int MinInactiveSeconds
		{
			get { return _minInactiveSeconds; }
			set
			{
				_minInactiveSeconds = value;
				RaisePropertyChanged("MinInactiveSeconds");
			}
		}

		public int InactiveMinutes
		{
			get
			{
				return _selectedIndex == -1
					? 0
					: _settings.MonitoringZones[_selectedIndex].InactiveTime.Minutes;
			}
			set
			{
				var timeSpan = _settings.MonitoringZones[_selectedIndex].InactiveTime;
				// Hours and seconds are kept. Example: 0:01:05 set to 0 minutes gives 0:00:05; its
				// total of 5 is under 10, so MinInactiveSeconds becomes 10 and the seconds are
				// lifted to 10.
				var newTime = new TimeSpan(timeSpan.Hours, value, timeSpan.Seconds);
				_settings.MonitoringZones[_selectedIndex].InactiveTime = newTime;
				UpdateMinInactiveSeconds();
				CorrectInactiveSeconds();
				RaisePropertyChanged("InactiveMinutes");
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
				return _selectedIndex == -1
					? 0
					: _settings.MonitoringZones[_selectedIndex].InactiveTime.Hours;
			}
			set
			{
				var timeSpan = _settings.MonitoringZones[_selectedIndex].InactiveTime;
				var newTime = new TimeSpan(value, timeSpan.Minutes, timeSpan.Seconds);
				_settings.MonitoringZones[_selectedIndex].InactiveTime = newTime;
				UpdateMinInactiveSeconds();
				CorrectInactiveSeconds();
				RaisePropertyChanged("InactiveHours");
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

		public void RaisePropertyChanged(string propertyName)
		{
			// Copying the event to a local makes the null check and the call use the same
			// delegate.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns the view model's own settings field, not a new object, after telling bindings to
		/// reread ZonesList.
		/// </summary>
		public ActivityMonitoringSettings GetSettings()
		{
			RaisePropertyChanged("ZonesList");
			return _settings;
		}

		public void AddNewZone(ZoneBase newZoneBase)
		{
			// The new zone copies the inactive time of the selected zone, or takes the default one
			// when no zone is selected.
			var timeSpan = SelectedIndex >= 0
				? _settings.MonitoringZones[SelectedIndex].InactiveTime
				: MonitoringZone.DefaultInactiveTime;
			var str = GetFreeZoneName();
			// The Id comes from the editor's zone, and the name is the first free default name.
			_settings.MonitoringZones.Add(new MonitoringZone
			{
				Id = newZoneBase.Id,
				InactiveTime = BinarySerializer.DeepClone<TimeSpan>(timeSpan),
				Name = str
			});
			RaisePropertyChanged("ZonesList");
		}

		public void DeleteZone(Guid zoneId)
		{
			// Only the first zone with the Id is removed, and the break leaves the loop right
			// after Remove so the changed collection is not enumerated further. An unknown Id
			// removes nothing but still raises ZonesList.
			foreach (var monitoringZone in _settings.MonitoringZones.Where(zone => zone.Id.Equals(zoneId)))
			{
				_settings.MonitoringZones.Remove(monitoringZone);
				break;
			}

			RaisePropertyChanged("ZonesList");
		}

		private void UpdateMinInactiveSeconds()
		{
			if (_selectedIndex == -1)
				return;
			var timeSpan = _settings.MonitoringZones[_selectedIndex].InactiveTime;
			// Example: a total of 0:00:45 is at most 59 seconds and gives a minimum of 10; 0:01:05
			// gives 0.
			MinInactiveSeconds = timeSpan.TotalSeconds <= 59.0 ? MinSeconds : 0;
		}

		private void CorrectInactiveSeconds()
		{
			if (_selectedIndex == -1)
				return;
			// Goes through the InactiveSeconds setter so the change is also announced to bindings.
			if (_settings.MonitoringZones[_selectedIndex].InactiveTime.TotalSeconds < 10.0)
				InactiveSeconds = MinSeconds;
		}

		private string GetFreeZoneName()
		{
			var num = 1;
			string s;
			// Tries the default name followed by 1, 2, 3 and so on until no zone has that exact
			// name. With zones named "<default> 1" and "<default> 2" it returns "<default> 3", and
			// each test rebuilds ZonesList.
			for (
				s = string.Format("{0} {1}", Strings.MacroscopSDK.ZoneDefaultName, num);
				ZonesList.FirstOrDefault(
					zone => string.Equals(zone.Name, s)) != null;
				s = string.Format("{0} {1}", Strings.MacroscopSDK.ZoneDefaultName, num))
				num++;
			return s;
		}
	}
}
