/*
 * Keeps a channel's blur settings editable. Stored BlurZones become ZonePolygons shared with a
 * BlurZoneEditorViewModel, and each is wrapped in a ZoneViewModel. A Blurs list of named entries
 * stays index-aligned with Zones, and the editor's ZoneAdded and ZoneRemoved events update both
 * lists. GetChannelSpecificSettings copies the Blurs names onto the polygons, then builds new
 * settings from each zone's id, points and name plus BlurOpt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.UserControls;
using MotionBlur.Common;

sealed class ZoneViewModel
{
	private readonly Guid _id;

	public ZoneViewModel(ZonePolygon zonePolygon)
	{
		_id = zonePolygon.Id;
		Contour = zonePolygon;
	}

	public ZonePolygon Contour { get; set; }

	public Guid Id => _id;

	public string Name => Contour.Name;
}

class ChannelBlurViewModel : BaseViewModel
{
	private readonly ChannelSpecificSettings _settings;
	private readonly Guid _channelId;

	private BlurZoneEditorViewModel _blurZoneEditorVm;

	public ChannelBlurViewModel(Guid id, ChannelSpecificSettings settings)
	{
		_channelId = id;
		// Null settings fall back to the defaults.
		_settings = settings == null
			? ChannelSpecificSettings.GetDefaultSettings()
			: new ChannelSpecificSettings(settings);
		BlurZoneEditorVm = new BlurZoneEditorViewModel();
		BlurZoneEditorVm.ZoneAdded += OnZoneAdded;
		BlurZoneEditorVm.ZoneRemoved += OnZoneRemoved;

		// Blurs must exist before SetPolygonsFromSettings runs, because setting Zones rebuilds
		// Blurs.
		Blurs = new ObservableCollection<BlurObjectViewModel>();

		SetPolygonsFromSettings(_settings.BlurZones);

		BlurOpt = _settings.BlurOptions;
	}

	public Guid ChannelId => _channelId;

	public BlurZoneEditorViewModel BlurZoneEditorVm
	{
		get => _blurZoneEditorVm;
		set { _blurZoneEditorVm = value; }
	}

	public ChannelSpecificSettings Settings => _settings;

	public int SelectedZoneIndex
	{
		get { return NotifyPropertyGet(() => SelectedZoneIndex); }
		set { NotifyPropertySet(() => SelectedZoneIndex, value); }
	}

	public ObservableCollection<ZoneViewModel> Zones
	{
		get { return NotifyPropertyGet(() => Zones); }
		// Assigning a new collection rebuilds Blurs with one entry per zone, which keeps the two
		// lists index-aligned.
		set { NotifyPropertySet(() => Zones, value); RecreateBlurObjects(); }
	}

	public ObservableCollection<BlurObjectViewModel> Blurs
	{
		get { return NotifyPropertyGet(() => Blurs); }
		set { NotifyPropertySet(() => Blurs, value); }
	}

	public BlurOptions BlurOpt
	{
		get { return (BlurOptions)NotifyPropertyGet(() => BlurOpt); }
		set { NotifyPropertySet(() => BlurOpt, value); }
	}

	public ChannelSpecificSettings GetChannelSpecificSettings()
	{
		SyncMetadataZonesWithBlurZones();
		var blurZones = new List<BlurZone>();
		foreach (ZoneViewModel zoneInfo in Zones)
		{
			var blurZone = new BlurZone(zoneInfo.Id, zoneInfo.Contour.Points.ToArray(), zoneInfo.Name);
			blurZones.Add(blurZone);
		}
		return new ChannelSpecificSettings(blurZones, BlurOpt);
	}

	#region Helpers

	private void SetPolygonsFromSettings(IEnumerable<BlurZone> blurZones)
	{
		var zonePolygons = new ObservableCollection<ZonePolygon>();
		var zones = new ObservableCollection<ZoneViewModel>();
		foreach (BlurZone blurZone in blurZones)
		{
			// The same ZonePolygon goes to the editor and to the ZoneViewModel, so point edits
			// made in the editor show through Contour.
			var zonePolygon = new ZonePolygon(blurZone.Id, blurZone.Name, blurZone.PolygonPoints);
			zonePolygons.Add(zonePolygon);

			var zoneInfo = new ZoneViewModel(zonePolygon);
			zones.Add(zoneInfo);
		}

		// Zones is set before SetZones because, with no stored zones, SetZones adds one, and the
		// ZoneAdded handler appends to Zones.
		Zones = zones;

		BlurZoneEditorVm.SetZones(zonePolygons);
	}

	private void OnZoneAdded(ZonePolygon newZonePolygon)
	{
		var newZone = new ZoneViewModel(newZonePolygon);

		var newBlur = new BlurObjectViewModel(newZone.Name);
		Blurs.Add(newBlur);

		Zones.Add(newZone);
	}

	private void OnZoneRemoved(Guid id)
	{
		// The index is taken before removal so that the Blurs entry at the same position is
		// removed too; an unknown id changes nothing.
		ZoneViewModel zoneInfo = Zones.FirstOrDefault(z => z.Id == id);
		if (zoneInfo == null)
		{
			return;
		}

		int removedZoneIndex = Zones.IndexOf(zoneInfo);
		Zones.Remove(zoneInfo);
		Blurs.RemoveAt(removedZoneIndex);
	}

	private void RecreateBlurObjects()
	{
		Blurs.Clear();

		foreach (ZoneViewModel zone in Zones)
		{
			var blur = new BlurObjectViewModel(zone.Name);
			Blurs.Add(blur);
		}
	}

	private void SyncMetadataZonesWithBlurZones()
	{
		for (int i = 0; i < Zones.Count; i++)
		{
			// Relies on Blurs and Zones having the same length and order.
			Zones[i].Contour.Name = Blurs[i].Name;
		}
	}

	#endregion
}
