/*
 * Connects the car-plate visualizer to a channel view. In an archive viewer it only draws
 * recognized plates. In a live view it builds a panel controller and a settings menu item, and
 * polls zone occupancy when parking mode lists zones. Polled counts go from a worker thread and a
 * 2-second timer to the controller on the UI thread. Manual count edits come back from the
 * controller and go out as a SetZoneCountCommand, whose returned event is raised on the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.Commands.Channels.Parameters;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using AutoVPRSPlugin;
using GUISDK.Controls;
using GUISDK.Helpers;
using GUISDK.Themes;
using GUISDK.Themes.Common.AttachGrid;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Visualizing.Parking;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Events;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Visualizing
{
	internal class CarVisualizer : PluginVisualiser
	{
		private Guid _channelId;
		private CarViewerPlateVisualizer _carViewerPlateVisualizer;
		private CarViewerPanelController _carViewerPanelController;
		private bool _barrierEnabled;
		private readonly Guid _analystId;
		/// <summary>
		/// Zone settings keyed by zone id. The same instance is passed to the panel controller, and
		/// its keys decide which zones are polled.
		/// </summary>
		private readonly Dictionary<Guid, ParkingZoneSettings> _parkingZones;
		private ThreadWrapper _threadWrapper;
		private Timer _timer;
		private MenuAction _editSettingsMenuAction;
		private IPluginClientToolSet _pluginToolSet;

		public CarVisualizer(Guid analystPluginId) : base(analystPluginId)
		{
			_analystId = analystPluginId;
			_parkingZones = new Dictionary<Guid, ParkingZoneSettings>();
		}

		public override DrawingVisual NullableDrawingVisual => _carViewerPlateVisualizer?.DrawingVisual;

		public override void Initialize(Guid channelId, IPluginClientToolSet pluginToolSet, IPluginVisualizerSet pluginVisualizerSet)
		{
			base.Initialize(channelId, pluginToolSet, pluginVisualizerSet);
			_channelId = channelId;
			_pluginToolSet = pluginToolSet;
			// Archive viewers get only the plate visualizer, so the controller, menu and polling
			// stay unset in that mode; the null-conditional calls elsewhere cover that case.
			if (DrawPanel is IPluginArchiveViewer)
			{
				_carViewerPlateVisualizer?.Dispose();
				_carViewerPlateVisualizer = new CarViewerPlateVisualizer(DrawPanel, ControlsContrainer);
				return;
			}
			var carContext = CarContext.Create(_pluginToolSet, channelId, AnalystPluginId);
			_carViewerPanelController?.Dispose();
			_carViewerPanelController = new CarViewerPanelController(AnalystPluginId, carContext, _channelId, ControlsContrainer,
				DrawPanel, pluginVisualizerSet.VisualizeParams, _parkingZones);
			_carViewerPanelController.ZoneCountChangeRequested += OnZoneCountChangeRequested;
			InitMenuItems();

			var generalSettings = pluginToolSet.ConfigReader.FindGeneralPluginSettings(_analystId) as GeneralSettings;
			if (generalSettings == null)
				return;

			// Stops any earlier timer and worker thread, waiting up to 5 seconds for the thread,
			// so a repeated Initialize does not leave an old poll running.
			_timer?.Dispose();
			_threadWrapper?.InterruptAndStop();
			_threadWrapper?.Join(5000);
			_parkingZones.Clear();
			// Zones load only with parking mode on. Otherwise the dictionary stays empty and the
			// return below skips polling.
			if (generalSettings.EnableParkingMode)
			{
				foreach (var zoneSettings in generalSettings.ParkingZones)
					_parkingZones.Add(zoneSettings.ZoneId, zoneSettings);
			}

			if (!_parkingZones.Any())
				return;

			const string visualizationInitTaskName = "CarVisualizerClientThread";
			// The worker thread fetches counts once. The timer's due time of 0 also makes its
			// first fetch immediate, and it repeats every 2000 ms.
			_threadWrapper = ThreadWrapper.Run(InitParkingZoneCount, visualizationInitTaskName, ThreadUtils.ThreadMaxStackSize);
			_timer = new Timer(ReceiveParkingZoneCount, null, 0, 2000);
		}

		/// <summary>
		/// Dispatches by event type: a license error notifies the controller with false, bad
		/// settings with true. A zone-count event updates zones and then leaves at the plate check
		/// below.
		/// </summary>
		public override async void ProcessEvent(Guid chnId, RawEvent chEv, bool isAlarm)
		{
			if (chEv is LicenseErrorEvent)
			{
				_carViewerPanelController?.NotifyAboutModuleError(false);
				return;
			}
			if (chEv is IncorrectSettingsEvent)
			{
				_carViewerPanelController?.NotifyAboutModuleError(true);
				return;
			}
			if (chEv is ZoneCountUpdatedVisualizationEvent zones)
				_carViewerPanelController?.SetZones(zones.ZoneData);
			if (!(chEv is PlateRecognizedEvent plateRecognizedEvent))
				return;
			// This method is async void, so an exception would not return to any caller; drawing
			// failures are logged here instead.
			try
			{
				_carViewerPlateVisualizer?.DrawRecognizedPlate(plateRecognizedEvent);
				if (_carViewerPanelController != null)
					await _carViewerPanelController.DrawRecognizedPlate(plateRecognizedEvent, isAlarm);
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, "Error visualization error");
			}
		}

		/// <summary>
		/// The thread reference is cleared only if the thread ended within 5 seconds. Any failure
		/// is logged so base.Release still runs.
		/// </summary>
		public override void Release()
		{
			try
			{
				if (_carViewerPanelController != null)
					_carViewerPanelController.ZoneCountChangeRequested -= OnZoneCountChangeRequested;
				_carViewerPlateVisualizer?.Dispose();
				_carViewerPanelController?.Dispose();
				_threadWrapper?.InterruptAndStop();
				if (_threadWrapper?.Join(5000) == true)
					_threadWrapper = null;
				_timer?.Dispose();
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, nameof(CarVisualizer) + "->Release");
			}
			base.Release();
		}

		/// <summary>
		/// Only archive viewers are reset, by swapping in a fresh plate visualizer.
		/// </summary>
		public override void Clear()
		{
			if (DrawPanel is IPluginArchiveViewer)
			{
				_carViewerPlateVisualizer?.Dispose();
				_carViewerPlateVisualizer = new CarViewerPlateVisualizer(DrawPanel, ControlsContrainer);
			}
		}

		private void InitMenuItems()
		{
			var generalSettings = _pluginToolSet.ConfigReader.GetFullPluginSettingsForChannel(AnalystPluginId, _channelId);
			// Barrier options are offered only when both barrier control and manual barrier
			// control are enabled for this channel.
			if (generalSettings.channelSpecificSettings is ChannelSettings channelSettings &&
				channelSettings.PluginBarrierControlEnabled && channelSettings.PluginBarrierManualControlEnabled)
			{
				_barrierEnabled = true;
			}
			_editSettingsMenuAction = new MenuAction(3, int.MaxValue - 1, null)
			{
				Header = Localization.Strings.AutoVPRSPlugin.Visualizator.ViewerSettings,
				IconIndex = -1,
				IsImage = true,
				PathImage = PathIconDictionary.GetTemplateByName(nameof(Icons.Car32Px)),
				IsPlugin = true,
				PathBrush = StyleDictionary.BlueBrush,
				Command = new RelayCommand(ShowSettingsEditor),
			};
			RegisterPluginMenuAction(_editSettingsMenuAction);
		}

		/// <summary>
		/// Opens a modal dialog seeded with the controller's current parameters. Applying calls
		/// OnSettingsSaved, and closing unchecks the menu item.
		/// </summary>
		private void ShowSettingsEditor(object o)
		{
			var carVisualizerParams = _carViewerPanelController.GetCarVisualizerParams();
			var settingsEditor = new CarViewerSettings(carVisualizerParams, _barrierEnabled);
			settingsEditor.SettingsApplied += () => OnSettingsSaved(settingsEditor);
			var styledWindow = new McStyledWindow
			{
				Content = settingsEditor,
				SizeToContent = SizeToContent.WidthAndHeight,
				Title = Localization.Strings.AutoVPRSPlugin.Visualizator.HeaderSettings,
				Owner = AncestorHelper.FindActiveWindow(),
				ResizeMode = ResizeMode.NoResize,
			};
			styledWindow.Closed += (sender, args) => { _editSettingsMenuAction.IsChecked = false; };
			styledWindow.ShowDialog();
		}

		private void InitParkingZoneCount(ThreadArgs threadArgs)
		{
			ReceiveParkingZoneCount(null);
		}

		/// <summary>
		/// Runs on the worker thread or a timer thread. It asks the channel for counts of the
		/// configured zone ids and expects a dictionary keyed by channel id that holds (zone id,
		/// count) pairs. It passes them to the controller on the UI thread. Command failures or
		/// unexpected result shapes are logged, and the timer keeps polling.
		/// </summary>
		private void ReceiveParkingZoneCount(object state)
		{
			try
			{
				var cmd = new GetParkingZonesDataCommand(_parkingZones.Keys.ToList());
				var result =
					(Dictionary<Guid, object>)_pluginToolSet.SendChannelsCommand(_analystId, new List<Guid> { _channelId }, cmd);
				var zoneMap = (List<Tuple<Guid, long>>)result[_channelId];
				Invoking.InvokeIfRequired(() =>
					_carViewerPanelController.SetZones(zoneMap));
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, nameof(CarVisualizer) + "->InitParkingZoneData");
			}
		}

		private void OnSettingsSaved(CarViewerSettings carViewerSettings)
		{
			// Edits the controller's parameter object in place and reapplies it. The dialog's
			// auto-select flag is inverted, and ShowPlatesPanel picks PlatesList over CarList.
			var carVisualizerParams = _carViewerPanelController.GetCarVisualizerParams();

			carVisualizerParams.DisableAutoSelectNewRecord = !carViewerSettings.IsAutoSelectNewRecord;
			carVisualizerParams.IsShowBarrier = carViewerSettings.ShowBarriers;
			carVisualizerParams.ViewMode =
				carViewerSettings.ShowPlatesPanel ? CarPanelViewModes.PlatesList : CarPanelViewModes.CarList;
			carVisualizerParams.CarPanelAdditionalInfoType = carViewerSettings.SelectedItemTypes;
			carVisualizerParams.IsGroupIdenticalPlates = carViewerSettings.IsGroupIdenticalPlates;
			_carViewerPanelController.ApplyPlateVisualizerParams(carVisualizerParams);
		}

		/// <summary>
		/// Sends the new count and comment to the channel, then raises the event the channel
		/// returns for this channel id.
		/// </summary>
		private void OnZoneCountChangeRequested(ParkingZoneCountChangingEventArgs parkingZoneCountChangingEventArgs)
		{
			var zoneId = parkingZoneCountChangingEventArgs.ZoneId;
			var newCount = parkingZoneCountChangingEventArgs.Count;
			var comment = parkingZoneCountChangingEventArgs.Comment;
			var cmd = new SetZoneCountCommand(zoneId, newCount, comment);
			var result =
				(Dictionary<Guid, object>)_pluginToolSet.SendChannelsCommand(_analystId, new List<Guid> { _channelId }, cmd);
			var ev = (RawEvent)result[_channelId];
			_pluginToolSet.GenerateEvent(_channelId, ev);
		}
	}
}
