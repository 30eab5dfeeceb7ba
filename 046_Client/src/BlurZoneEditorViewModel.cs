/*
 * Edits the list of blur zone polygons for one channel. It adds zones through a
 * ZonePolygonFactory, deletes the selected zone, and writes polygon edits from a
 * ResizingBorderEditorVm back into Zones. SetZones must be called before the commands run, because
 * they index Zones. Each add or delete raises ZoneAdded or ZoneRemoved after Zones has changed, so
 * a listener can mirror the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Controls.Polygon;
using GUISDK.Controls.ResizingBorder;
using GUISDK.Helpers;
using Localization;

internal class BlurZoneEditorViewModel : BaseViewModel
{
	private readonly IZonePolygonCreator _zonePolygonCreator;

	#region Constructor

	public BlurZoneEditorViewModel()
	{
		IsArchiveEnabled = true;

		ResizingBorderEditorVm = new ResizingBorderEditorVm();
		ResizingBorderEditorVm.PolygonChanged += OnPolygonChanged;

		// Adding is enabled only while Zones holds fewer than MaxZoneCount items; when Zones is
		// null the lifted comparison is false.
		AddNewZoneCommand = new RelayCommand(AddNewZone, parameter => CanAddZone);
		DeleteZoneCommand = new RelayCommand(DeleteZone, CanDelete);
		_zonePolygonCreator = new ZonePolygonFactory();
	}

	#endregion

	public ICommand AddNewZoneCommand { get; }

	public ICommand DeleteZoneCommand { get; }

	public int SelectedZoneIndex
	{
		get { return NotifyPropertyGet(() => SelectedZoneIndex); }
		set
		{
			// Skipping equal values avoids pushing the same selection to the border editor again.
			if (SelectedZoneIndex == value) return;
			NotifyPropertySet(() => SelectedZoneIndex, value);
			ResizingBorderEditorVm.SelectedZoneIndex = value;
		}
	}

	public ObservableCollection<ZonePolygon> Zones
	{
		get => NotifyPropertyGet(() => Zones);
		set => NotifyPropertySet(() => Zones, value);
	}

	public ObservableCollection<BlurObjectViewModel> BlurObjects
	{
		get => NotifyPropertyGet(() => BlurObjects);
		set => NotifyPropertySet(() => BlurObjects, value);
	}

	public ResizingBorderEditorVm ResizingBorderEditorVm { get; set; }

	public int MaxZoneCount { get; set; }

	public bool IsArchiveEnabled { get; set; }

	public event Action<ZonePolygon> ZoneAdded;

	public event Action<Guid> ZoneRemoved;

	public void SetZones(ObservableCollection<ZonePolygon> zonePolygons)
	{
		if (zonePolygons.Count == 0) // add new zone if there are no initial zones
		{
			Zones = new ObservableCollection<ZonePolygon>();
			AddNewZone();
		}
		else
		{
			Zones = zonePolygons;
		}

		// The border editor gets the same collection instance, so its polygons and Zones are one
		// list.
		ResizingBorderEditorVm.Polygons = Zones;
	}

	private bool CanAddZone => MaxZoneCount > Zones?.Count;

	private void OnPolygonChanged(PolygonChangedEventArgs eventArgs)
	{
		int zoneIndex = eventArgs.ZoneIndex;
		Point[] points = eventArgs.Points;
		if (zoneIndex < 0 || zoneIndex > Zones.Count - 1)
		{
			return;
		}

		Zones[zoneIndex].Points = points.ToList();
	}

	private void AddNewZone(object parameter = null)
	{
		ZonePolygon selectedZone = null;
		if (SelectedZoneIndex >= 0 && SelectedZoneIndex < Zones.Count)
		{
			selectedZone = Zones[SelectedZoneIndex];
		}
		// The current count numbers the new name, and the selected zone gives the shape the new
		// one is offset from.
		ZonePolygon zonePolygon = _zonePolygonCreator.CreateZonePolygon(Zones.Count, selectedZone);
		Zones.Add(zonePolygon);

		ZoneAdded?.Invoke(zonePolygon);

		SelectedZoneIndex = Zones.Count - 1;
	}

	private void DeleteZone(object parameter)
	{
		if (SelectedZoneIndex == -1)
		{
			return;
		}

		Guid zoneIdToRemove = Zones[SelectedZoneIndex].Id;

		// удаляем из имеющихся зон
		Zones.RemoveAt(SelectedZoneIndex);

		int maxIndex = Zones.Count - 1;
		// Example: with three zones and index 2 selected, removal leaves two, so the selection
		// moves to 1. CanDelete keeps at least one zone, so maxIndex never drops below 0.
		if (SelectedZoneIndex > maxIndex)
		{
			SelectedZoneIndex = maxIndex;
		}

		ZoneRemoved?.Invoke(zoneIdToRemove);
	}

	private bool CanDelete(object parameter) => Zones?.Count > 1;
}
