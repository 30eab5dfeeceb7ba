/*
 * Plugin event processor that, on ApplySettings, subscribes to a plate-event poller for the
 * configured connection and builds a CarMatcher from the catalog; every picture record in an
 * arriving batch that the matcher links to a catalog car becomes a GyrfalconEvent. ShowSettings
 * edits copies of the stored settings in a modal window and stores new settings only when the
 * dialog is accepted and the connection passes validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace GyrfalconPlugin
{
	[PluginGUILocalizedName("Plugins.Integration.Gyrfalcon.PluginName")]
	[Guid("0C67EB0B-0300-4D19-A52D-D136B0F12034")]
	[PluginHasSettings]
	internal class GyrfalconEventProcessor : EventProcessor
	{
		private PlateEventPoller _lprEventsReceiver;

		private CarMatcher _catalogHandler;

		public override void ApplySettings(IArchiveEventsReader reader, PluginSettings pluginSettings)
		{
			// Without general settings the current poller and matcher stay as they were.
			if (pluginSettings.generalSettings == null)
			{
				return;
			}

			var settings = (GyrfalconSettings) pluginSettings.generalSettings;
			// The poller comes from WatcherRegistry keyed by connection settings, so the handler
			// is detached from any earlier poller before subscribing again.
			if (_lprEventsReceiver != null) _lprEventsReceiver.PlatesArrived -= OnNewEventReceived;
			_lprEventsReceiver = WatcherRegistry.GetOrCreate(settings.ConnectionSettings);
			_lprEventsReceiver.PlatesArrived += OnNewEventReceived;
			// The matcher is rebuilt on every apply, so a new catalog applies to the next batch.
			_catalogHandler = new CarMatcher(settings.CatalogSettings);

		}

		private void OnNewEventReceived(object sender, NewPlatesEventArgs e)
		{
			foreach (PictureRecord taskInfo in e.Plates)
			{
				Car car;
				if (_catalogHandler.TryFindCar(taskInfo, out car))
				{
					GenerateEvent(new GyrfalconEvent(car, taskInfo), false);
				}
			}
		}

		public override PluginSettings ShowSettings(PluginSettings settings)
		{
			if (settings.generalSettings == null)
			{
				// A first-time call gets default settings; this instance stays in settings even if
				// the dialog is cancelled.
				settings.generalSettings = new GyrfalconSettings();
			}

			var generalsSettings = (GyrfalconSettings) settings.generalSettings;

			// Cloned so the dialog works on copies and cancelling leaves the stored settings as
			// they were.
			var connectionSettings = (ConnectionSettings) generalsSettings.ConnectionSettings.Clone();
			var catalogSettings = (CatalogSettings) generalsSettings.CatalogSettings.Clone();

			var settingsWindowViewModel = new SettingsWindowViewModel(connectionSettings);
			var catalogSettingsViewModel = new CatalogSettingsViewModel(catalogSettings);

			var settingsWindow = new SettingsWindow
			{
				DataContext = settingsWindowViewModel,
				MainPanel = {DataContext = catalogSettingsViewModel}
			};

			settingsWindowViewModel.RequestClose += (sender, e) => settingsWindow.Close();

			settingsWindow.ShowDialog();

			if (!settingsWindowViewModel.DialogResult)
			{
				return settings;
			}

			var validator = new ConnectionSettingsValidator();
			IEnumerable<string> rules;
			ConnectionSettings connection = settingsWindowViewModel.ConnectionSettings;
			CatalogSettings catalog = CatalogSettingsMapper.ToCatalogSettings(catalogSettingsViewModel.CatalogSettingsModel);
			// Only the connection is validated; on failure each broken rule is logged and the
			// previous settings are returned.
			if (!connection.Validate(validator, out rules))
			{
				foreach (string rule in rules)
				{
					GyrfalconPluginDefinition.Logger.LogInfo(rule);
				}

				return settings;
			}

			settings.generalSettings = new GyrfalconSettings(connection, catalog);

			return settings;
		}

		public override void ReleaseResources()
		{
			_lprEventsReceiver?.Dispose();
		}
	}
}
