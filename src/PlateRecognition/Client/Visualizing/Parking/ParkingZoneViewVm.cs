/*
 * Keeps the list of zone view-models in step with polled (zone id, count) pairs. An unknown id
 * rebuilds the list from the zone settings; otherwise matching zones only get new counts. Zones in
 * edit mode are never overwritten, and a rebuild is skipped while any zone is being edited. Each
 * zone's count request is forwarded through ZoneCountChangeRequested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GUISDK.Helpers;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Visualizing.Parking
{
	internal class ParkingZoneViewVm : BaseViewModel
	{
		private readonly Dictionary<Guid, ParkingZoneSettings> _zones;
		private readonly bool _canEditParkingZoneCount;

		public ParkingZoneViewVm(Dictionary<Guid, ParkingZoneSettings> zones, bool canEditParkingZoneCount)
		{
			_zones = zones;
			_canEditParkingZoneCount = canEditParkingZoneCount;
			Zones = new ObservableCollection<ParkingZoneVm>();
		}

		public Action<ParkingZoneCountChangingEventArgs> ZoneCountChangeRequested;

		public bool ZoneCountEnabled
		{
			get => NotifyPropertyGet(() => ZoneCountEnabled);
			private set => NotifyPropertySet(() => ZoneCountEnabled, value);
		}

		/// <summary>
		/// Handlers move to the new collection only when a whole collection is assigned. Zones
		/// added to the collection afterwards are not subscribed.
		/// </summary>
		public ObservableCollection<ParkingZoneVm> Zones
		{
			get => NotifyPropertyGet(() => Zones);
			set
			{
				if (Zones != null)
				{
					foreach (var zone in Zones)
						zone.CountSetRequested -= OnSetCountRequested;
				}
				NotifyPropertySet(() => Zones, value);
				if (Zones == null)
					return;
				foreach (var zone in Zones)
					zone.CountSetRequested += OnSetCountRequested;
			}
		}

		public bool IsLicenseError
		{
			get => NotifyPropertyGet(() => IsLicenseError);
			set => NotifyPropertySet(() => IsLicenseError, value);
		}

		public void SetZones(IReadOnlyList<Tuple<Guid, long>> zoneData)
		{
			if (NeedToRecreateZones(zoneData))
			{
				RecreateZones(zoneData);
				return;
			}
			UpdateZones(zoneData);
		}

		/// <summary>
		/// Returns true when Zones is null or any incoming id is missing from it; zones absent from
		/// the data force no rebuild. With zones A and B, data for A and C rebuilds the list, while
		/// data for A alone only updates A.
		/// </summary>
		private bool NeedToRecreateZones(IReadOnlyList<Tuple<Guid, long>> zoneData)
		{
			var needToRecreate = false;
			if (Zones == null)
				return true;
			foreach (var tuple in zoneData)
			{
				var notFound = true;
				foreach (var zone in Zones)
				{
					if (zone.Id == tuple.Item1)
					{
						notFound = false;
						break;
					}
				}
				if (notFound)
				{
					needToRecreate = true;
					break;
				}
			}
			return needToRecreate;
		}

		private void RecreateZones(IReadOnlyList<Tuple<Guid, long>> zoneData)
		{
			ZoneCountEnabled = true;
			// The projection is deferred, so settings lookups run only if the rebuild goes ahead.
			// Those lookups throw for an id that is not in _zones.
			var createdZones = zoneData
				.Select(d => new ParkingZoneVm(_zones[d.Item1], d.Item2, _canEditParkingZoneCount));
			var changingMode = Zones?.Any(z => z.CountEditModeEnabled) == true;
			if (changingMode)
				return;
			Zones = new ObservableCollection<ParkingZoneVm>(createdZones);
			if (Zones.Count == 0)
				ZoneCountEnabled = false;
		}

		private void UpdateZones(IReadOnlyList<Tuple<Guid, long>> zoneData)
		{
			foreach (var tuple in zoneData)
			{
				foreach (var zone in Zones)
				{
					if (zone.Id != tuple.Item1 || zone.CountEditModeEnabled)
						continue;
					zone.AssignedCount = tuple.Item2;
					break;
				}
			}
		}

		private void OnSetCountRequested(ParkingZoneCountChangingEventArgs parkingZoneCountChangingEventArgs)
		{
			ZoneCountChangeRequested?.Invoke(parkingZoneCountChangingEventArgs);
		}
	}
}
