/*
 * Backs zone editing in the channel settings. The view model keeps an observable list of zone
 * polygons and hands that same list to a polygon editor. It offers add and delete commands that
 * are limited by a maximum count and by keeping at least one zone. Shapes edited in the editor are
 * written back into the matching zone's points. Additions and removals are announced through
 * events that carry the new polygon or the removed id. New polygons come from a factory that
 * either places a default square or copies the selected zone with a small offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Controls.Polygon;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using ShelfFullness.Common;

internal class ShelfZonesViewModel : BaseViewModel
{
	private readonly IZonePolygonFactory _zonePolygonCreator;
	private readonly ICommand _addNewZoneCommand;
	private readonly ICommand _deleteZoneCommand;
	private int _maxZoneCount;
	private bool _isArchiveEnabled;

	public event Action<ZonePolygon> ZoneAdded;
	public event Action<Guid> ZoneDeleted;

	public ICommand AddNewZoneCommand { get { return _addNewZoneCommand; } }
	public ICommand DeleteZoneCommand { get { return _deleteZoneCommand; } }

	public int SelectedZoneIndex
	{
		get { return NotifyPropertyGet(() => SelectedZoneIndex); }
		set
		{
			if (SelectedZoneIndex == value)
			{
				return;
			}

			NotifyPropertySet(() => SelectedZoneIndex, value);
			// This keeps the editor's selection in step, and the equality check above stops
			// repeated forwarding.
			PolygonEditorVm.SelectedZoneIndex = value;
		}
	}

	public ObservableCollection<ZonePolygon> Zones
	{
		get { return NotifyPropertyGet(() => Zones); }
		set { NotifyPropertySet(() => Zones, value); }
	}

	public ObservableCollection<Shelf> Shelves
	{
		get { return NotifyPropertyGet(() => Shelves); }
		set { NotifyPropertySet(() => Shelves, value); }
	}

	public PolygonEditorVm PolygonEditorVm { get; set; }

	public int MaxZoneCount { get => _maxZoneCount; set => _maxZoneCount = value; }

	public bool IsArchiveEnabled { get => _isArchiveEnabled; set => _isArchiveEnabled = value; }

	/// <summary>
	/// While Zones is null, both lifted comparisons are false, so both commands stay disabled until
	/// SetZones runs.
	/// </summary>
	private bool CanAddZone { get { return MaxZoneCount > Zones?.Count; } }
	/// <summary>
	/// Deleting needs at least two zones so that one remains.
	/// </summary>
	private bool CanDeleteZone { get { return Zones?.Count > 1; } }

	public ShelfZonesViewModel()
	{
		_zonePolygonCreator = new ZonePolygonCreator();
		IsArchiveEnabled = true;
		PolygonEditorVm = new PolygonEditorVm();
		PolygonEditorVm.PolygonChanged += OnPolygonChanged;
		_addNewZoneCommand = new RelayCommand(OnAddClick, CanAddNewZone);
		_deleteZoneCommand = new RelayCommand(OnZoneDelete, CanDeleteZoneCommand);
	}

	public void SetZones(ObservableCollection<ZonePolygon> zonePolygons)
	{
		// An empty input is replaced by a fresh collection seeded with one default zone, so the
		// passed empty collection is not kept.
		if (zonePolygons.Count == 0)
		{
			Zones = new ObservableCollection<ZonePolygon>();
			OnAddClick(null);
		}
		else
		{
			Zones = zonePolygons;
		}

		// The editor gets the same collection instance, so both work on one list.
		PolygonEditorVm.Polygons = Zones;
	}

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

	private void OnAddClick(object obj)
	{
		ZonePolygon selectedZone = null;

		if (SelectedZoneIndex >= 0 && SelectedZoneIndex < Zones.Count)
		{
			selectedZone = Zones[SelectedZoneIndex];
		}

		// Zones.Count sets the number in the default name, and the selected zone, if there is one,
		// is the template for the offset copy.
		ZonePolygon newPolygon = _zonePolygonCreator.CreateZonePolygon(Zones.Count, selectedZone);
		Zones.Add(newPolygon);
		ZoneAdded?.Invoke(newPolygon);
		// The new zone is announced before it becomes selected.
		SelectedZoneIndex = Zones.Count - 1;
	}

	private void OnZoneDelete(object obj)
	{
		if (SelectedZoneIndex == -1)
		{
			return;
		}

		Guid deletedPolygonId = Zones[SelectedZoneIndex].Id;
		Zones.RemoveAt(SelectedZoneIndex);

		int lastZoneIndex = Zones.Count - 1;

		// Deleting the last entry moves the selection to the new last one, so index 3 of 4 becomes
		// 2. ZoneDeleted fires after this.
		if (SelectedZoneIndex > lastZoneIndex)
		{
			SelectedZoneIndex = lastZoneIndex;
		}

		ZoneDeleted?.Invoke(deletedPolygonId);
	}

	private bool CanAddNewZone(object obj)
	{
		return CanAddZone;
	}

	private bool CanDeleteZoneCommand(object obj)
	{
		return CanDeleteZone;
	}
}

internal class ZonePolygonCreator : IZonePolygonFactory
{
	private const double PolygonShift = 0.04;


	public ZonePolygon CreateZonePolygon(int zonesCount, ZonePolygon selectedZone)
	{
		var defaultName =
			string.Format("{0} {1}", Strings.BrirarelSDK.ShelfDefaultName, zonesCount + 1);
		// The default square is used for the first zone or when no zone is selected.
		List<Point> points = zonesCount == 0 || selectedZone == null
			? GetDefaultZonePolygonCoordinates()
			: GetMovedZonePolygonCoordinates(selectedZone);

		return new ZonePolygon(Guid.NewGuid(), defaultName, points);
	}

	private List<Point> GetDefaultZonePolygonCoordinates()
	{
		var topLeftAngle = new Point(0.34, 0.34);
		var topRightAngle = new Point(0.66, 0.34);
		var bottomRightAngle = new Point(0.66, 0.66);
		var bottomLeftAngle = new Point(0.34, 0.66);
		var points = new List<Point> { topLeftAngle, topRightAngle, bottomRightAngle, bottomLeftAngle };
		return points;
	}

	private List<Point> GetMovedZonePolygonCoordinates(ZonePolygon selectedZone)
	{
		// Each axis is shifted for the whole polygon only if every point stays below 1 after the
		// shift. One point at X 0.97 keeps all X values unchanged, which preserves the shape.
		bool moveHorizontally = selectedZone.Points.All(point => point.X + PolygonShift < 1);
		bool moveVertically = selectedZone.Points.All(point => point.Y + PolygonShift < 1);
		var movedPoints = new List<Point>();

		foreach (Point point in selectedZone.Points)
		{
			double x = moveHorizontally ? point.X + PolygonShift : point.X;
			double y = moveVertically ? point.Y + PolygonShift : point.Y;
			Point movedPoint = new Point(x, y);
			movedPoints.Add(movedPoint);
		}

		return movedPoints;
	}
}

internal class Shelf : BaseViewModel
{
	public Shelf(string name, Threshold threshold, CheckInterval updateInterval)
	{
		Name = name;
		Threshold = threshold;
		UpdateInterval = updateInterval;
	}

	public string Name
	{
		get { return NotifyPropertyGet(() => Name); }
		set { NotifyPropertySet(() => Name, value); }
	}

	public Threshold Threshold
	{
		get { return NotifyPropertyGet(() => Threshold); }
		set { NotifyPropertySet(() => Threshold, value); }
	}

	public CheckInterval UpdateInterval
	{
		get { return NotifyPropertyGet(() => UpdateInterval); }
		set { NotifyPropertySet(() => UpdateInterval, value); }
	}
}
