/*
 * Draws shelf-fullness zones over the video. It keeps the latest ZoneInfo per zone id, then
 * rebuilds a PolygonEditor for the outlines and one PercentageInfoPanel per zone, placed inside
 * the centred drawing panel. Zone outlines come from the channel settings on the first event and
 * afterwards from ShelfVisualizationEvent updates. In archive mode a ShelfAlertEvent draws a
 * single alert zone. Every redraw clears and recreates the controls, and nothing is drawn while
 * editing suspends drawing or the contours option is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Dialogs;
using Gardalor.GUI.Dialogs.RTVisualization;
using Gardalor.PrimitiveTypes;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Controls.Polygon;
using Localization;
using Strings = Localization.Strings;

using ShelfFullness.Client;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;

internal class ShelfFullnessVisualiser : PluginVisualiser
{
	#region Fields

	#region IPluginVisualiser fields

	protected IDrawingPanel DrawingPanelHost;

	#endregion IPluginVisualiser fields

	/// <summary>
	/// Holds the latest state per zone id. Its enumeration order is what pairs zones with polygons
	/// in UpdateDrawing.
	/// </summary>
	private readonly Dictionary<Guid, ZoneInfo> _zoneStates;
	/// <summary>
	/// Set by Initialize so that the first ProcessEvent seeds _zoneStates from the channel
	/// settings; cleared after that.
	/// </summary>
	private bool _initialized;

	private MenuAction _menuAction;
	/// <summary>
	/// Drawing panel size as of the last UpdatePanels. It is used to scale normalized zone points
	/// and to detect resizes.
	/// </summary>
	private double _objectZoneHeight;
	private double _objectZoneWidth;
	/// <summary>
	/// Margins that centre the drawing panel inside the container.
	/// </summary>
	private Thickness _thickness;
	private ShelfVisualizerParams _visualizeParams;
	private MenuAction _zonesMenuAction;
	private PolygonEditor _polygons;
	/// <summary>
	/// Info panels added to the container, kept so that Clear can remove them.
	/// </summary>
	private List<PercentageInfoPanel> _infoPanels;

	/// <summary>
	/// True for disabling all drawings.
	/// </summary>
	private bool _isEditionMode;
	private readonly DrawingVisual _visual;

	#endregion

	public ShelfFullnessVisualiser(
		Guid pluginId) : base(pluginId)
	{
		this._zoneStates = new Dictionary<Guid, ZoneInfo>();
	}

	#region IPluginVisualiser implementation

	public override DrawingVisual RenderVisual
	{
		get { return _visual; }
	}

	public override void Initialize(
		Guid recordChannelGuid,
		IPluginClientToolSet pluginClientToolset,
		IPluginVisualizerSet pluginVisualizerSet)
	{
		base.Initialize(
			recordChannelGuid,
			pluginClientToolset,
			pluginVisualizerSet);

		this.DrawingPanelHost = pluginVisualizerSet.DrawingPanel;
		PluginVisualizerParams visualizeParams = pluginVisualizerSet.VisualizeParams;

		// Creating the params object here means later changes to ShowObjContours are written into
		// the object the host holds.
		if (visualizeParams.ParamsRef == null)
		{
			visualizeParams.ParamsRef = new ShelfVisualizerParams();
		}

		this._visualizeParams = (ShelfVisualizerParams)visualizeParams.ParamsRef;

		// This must run after _visualizeParams is set, because the menu's checked state is read
		// from it.
		this._InitializeDisplayingMenusActions();

		this._initialized = true;

		_polygons = new PolygonEditor { };
		_infoPanels = new List<PercentageInfoPanel> { };

		ControlsContrainer.SizeChanged += this.ControlsContainerSizeChanged;
	}

	public override void SetDrawingSuspended(bool isEditing)
	{
		_isEditionMode = isEditing;
		this.UpdateDrawing();
	}

	public override void Clear()
	{
		if (ControlsContrainer == null)
		{
			return;
		}

		// Only controls this visualiser added are removed; other children of the container stay.
		foreach (var p in _infoPanels)
		{
			ControlsContrainer.Children.Remove(p);
		}

		_infoPanels.Clear();
		ControlsContrainer.Children.Remove(_polygons);
	}

	public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
	{
		if (_initialized)
		{
			var settings = PluginClientToolset.ConfigReader.GetFullPluginSettingsForChannel(Guid.Parse("4DB4D1D7-1F67-440F-9ED2-182C78184105"), channelId).channelSpecificSettings as ShelfFullnessSettings;

			if (settings != null)
			{
				foreach (var zone in settings.DetectionZones)
				{
					// Seeded zones get fullness 0, IsFull true and Rect.Empty. The empty rect
					// makes DrawInfoPanel show them as loading until a visualization event
					// replaces the state.
					this._zoneStates[zone.Id] = new ZoneInfo(
						zone.Id,
						zone.Name,
						zone.PolygonPoints,
						0,
						true,
						Rect.Empty);
				}
				this.UpdatePanels();
				this.UpdateDrawing();
			}

			// Cleared even when no settings were found, so the settings are read only once.
			_initialized = false;
		}

		// The int cast ignores differences under one unit, so only a size change of at least 1
		// triggers a re-layout.
		bool panelWidthHadChanged = (int)Math.Abs(_objectZoneWidth - DrawingPanelHost.PanelWidth) > 0;
		bool panelHeightHadChanged = (int)Math.Abs(_objectZoneHeight - DrawingPanelHost.PanelHeight) > 0;

		if (panelWidthHadChanged || panelHeightHadChanged)
		{
			this.UpdatePanels();
			this.UpdateDrawing();
		}

		var visualizationEvent = chEv as ShelfVisualizationEvent;
		if (visualizationEvent != null)
		{
			this.UpdatePanels();
			this.DrawZone(visualizationEvent);
		}

		// Alerts are drawn only in archive mode. Live mode stops after the visualization update.
		if (!ArchiveMode)
		{
			return;
		}

		var alertEvent = chEv as ShelfAlertEvent;
		if (alertEvent == null)
		{
			return;
		}

		var alertSettings = PluginClientToolset.ConfigReader.GetFullPluginSettingsForChannel(Guid.Parse("4DB4D1D7-1F67-440F-9ED2-182C78184105"), channelId).channelSpecificSettings as ShelfFullnessSettings;
		if (alertSettings == null)
		{
			return;
		}

		var polygon = alertSettings.DetectionZones.FirstOrDefault(z => z.Id == alertEvent.ZoneId)?.PolygonPoints;
		this.DrawZoneAlarmState(polygon, alertEvent.ZoneName, alertEvent.FullnessPercent);
	}

	#endregion IPluginVisualiser implementation

	#region Private methods

	private void UpdatePanels()
	{
		this.UpdatePanels(ControlsContrainer.ActualWidth, ControlsContrainer.ActualHeight);
	}

	/// <summary>
	/// Example: a 1000x600 container around an 800x450 panel gives margins of 100 left and right
	/// and 75 top and bottom.
	/// </summary>
	private void UpdatePanels(double width, double height)
	{
		this._objectZoneHeight = DrawingPanelHost.PanelHeight;
		this._objectZoneWidth = DrawingPanelHost.PanelWidth;

		double thicknessX = (width - _objectZoneWidth) / 2.0;
		double thicknessY = (height - _objectZoneHeight) / 2.0;

		this._thickness = new Thickness(thicknessX, thicknessY, thicknessX, thicknessY);
	}

	protected override void OnShowContoursRequested()
	{
		this.ContAction_Click(null);
	}

	private void ContAction_Click(object sender)
	{
		// Takes the value the checkable menu item has already toggled, so the menu click and
		// OnShowContoursRequested both use the current check state.
		this._visualizeParams.ShowObjContours = this._menuAction.IsChecked;
		this.UpdateDrawing();
	}

	private void DrawZone(ShelfVisualizationEvent evt)
	{
		var zone = evt.Zone;
		// Replaces the stored state, so each redraw uses the newest fullness and rect for that
		// zone.
		this._zoneStates[zone.Id] = zone;
		this.UpdateDrawing();
	}

	private void DrawZoneAlarmState(Point[] polygon, string zoneName, int fullnessPercent)
	{
		this.UpdatePanels();
		// Only this zone is drawn, since DrawZones clears the previous outlines and panels first.
		var zonePolygon = new ZonePolygon(Guid.NewGuid(), zoneName, polygon);
		var zone = new List<ZonePolygon>() { zonePolygon };
		if (!_isEditionMode)
		{
			this.DrawZones(zone);
			this.DrawInfoPanel(zonePolygon, zoneName, fullnessPercent, false, false);
		}
	}

	private void UpdateDrawing()
	{
		if (_isEditionMode)
		{
			return;
		}

		// Turning contours off removes all drawn controls rather than hiding them.
		if (!this._visualizeParams.ShowObjContours || ControlsContrainer == null)
		{
			this.Clear();
			return;
		}

		var polygons = new List<ZonePolygon>();
		foreach (var z in this._zoneStates.Values)
		{
			var name = z.Name;
			var points = z.PolygonPoints.ToArray();
			// A fresh Guid is made on each redraw; the ZonePolygon id is not tied to the zone id.
			var polygon = new ZonePolygon(Guid.NewGuid(), name, points);
			polygons.Add(polygon);
		}
		this.DrawZones(polygons);

		// ElementAt(i) walks the same dictionary again. It pairs with polygons only because
		// _zoneStates is not changed between the two loops.
		for (int i = 0; i < polygons.Count; i++)
		{
			var zone = _zoneStates.Values.ElementAt(i);
			var polygon = polygons[i];
			this.DrawInfoPanel(polygon, zone);
		}
	}

	private void ControlsContainerSizeChanged(object sender, SizeChangedEventArgs e)
	{
		// Without a container, the margins come from the new size reported by the event.
		if (ControlsContrainer == null)
		{
			this.UpdatePanels(e.NewSize.Width, e.NewSize.Height);
		}
		else
		{
			this.UpdatePanels();
		}
		this.UpdateDrawing();
	}

	private void DrawZones(IEnumerable<ZonePolygon> polygonsToDraw)
	{
		// Clearing first leaves a single PolygonEditor and no stale panels in the container.
		this.Clear();
		var size = new Size(_objectZoneWidth, _objectZoneHeight);
		// The editor is sized to the drawing panel and offset by the margins so that its
		// normalized points line up with the video area.
		this._polygons = new PolygonEditor(size, polygonsToDraw, true);
		Canvas.SetLeft(this._polygons, _thickness.Left);
		Canvas.SetTop(this._polygons, _thickness.Top);
		ControlsContrainer.Children.Add(this._polygons);
	}

	private void DrawInfoPanel(ZonePolygon polygon, ZoneInfo shelf)
	{
		// Rect.Empty marks zones still carrying the initial settings seed, which are shown as
		// loading.
		var isLoading = shelf.RelRect == Rect.Empty;
		DrawInfoPanel(polygon, shelf.Name, shelf.CurrentFullness, shelf.IsFull, isLoading);
	}
	private void DrawInfoPanel(ZonePolygon polygon, string name, int currentFullness, bool isAboveThreshold, bool isLoading)
	{
		var panel = new PercentageInfoPanel
		{
			PanelName = name,
			PercentageValue = currentFullness,
			IsAboveThreshold = isAboveThreshold,
			IsLoading = isLoading
		};
		// Panel size follows the drawing panel width: under 500 is tiny, 500 to under 800 is
		// medium, and 800 or more is big.
		if (_objectZoneWidth < 500)
		{
			panel.PanelSize = PercentageInfoPanelSize.Tiny;
		}
		else if (_objectZoneWidth < 800)
		{
			panel.PanelSize = PercentageInfoPanelSize.Medium;
		}
		else
		{
			panel.PanelSize = PercentageInfoPanelSize.Big;
		}

		var BaricenterPoint = PolygonLabelAnchor.GetBaricenter(polygon.Points);

		// Canvas.Right is the distance from the container's right edge, so the panel's right side
		// lands on the anchor. With width 800, anchor X 0.9 and margin 100: 800 - 720 + 100 = 180.
		double right = _objectZoneWidth - (_objectZoneWidth * BaricenterPoint.X) + _thickness.Right;
		double top = _objectZoneHeight * BaricenterPoint.Y + _thickness.Top;

		Canvas.SetRight(panel, right);
		Canvas.SetTop(panel, top);

		ControlsContrainer.Children.Add(panel);
		this._infoPanels.Add(panel);
	}

	#region MenuHandlers

	/// <summary>
	/// Initializes displaying menus actions.
	/// </summary>
	private void _InitializeDisplayingMenusActions()
	{
		// A checkable item whose initial state comes from the stored ShowObjContours; its command
		// routes to ContAction_Click.
		this._menuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			IsPlugin = true,
			IsCheckable = true,
			Header = Strings.Plugins.ShelfFullness.UpdateEmptyShelfHeader,
			IsChecked = _visualizeParams.ShowObjContours,
			Command = new RelayCommand(this.ContAction_Click)
		};

		_zonesMenuAction = new MenuAction(3, int.MaxValue - 1, null)
		{
			Header = Strings.Plugins.ShelfFullness.PluginName,
			IsPlugin = true,
		};

		// The contours item sits under a submenu titled with the plugin name, and only that parent
		// is registered.
		_zonesMenuAction.Items.Add(_menuAction);

		this.RegisterPluginMenuAction(_zonesMenuAction);
	}

	#endregion

	#endregion Private methods
}
