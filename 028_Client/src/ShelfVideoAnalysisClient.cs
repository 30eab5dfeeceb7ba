/*
 * Settings and zone provider for the shelf analysis plugin. SetSettings opens a modal editor on a
 * copy of the channel settings and returns either new settings or the ones it was given. GetZones
 * exposes each detection zone's id and name to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using ShelfFullness.Common;

[Guid("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.ShelfFullness.PluginName")]
internal sealed class ShelfVideoAnalysisClient : IVideoAnalystClient
{
	#region Public methods

	public PluginSettings SetSettings(
		Guid channel,
		ISettingsHost settingsHost,
		PluginSettings settings,
		object decodingService,
		IPluginClientToolSet pluginClientToolSet)
	{
		var settingsOriginal = (ShelfFullnessSettings)settings.channelSpecificSettings;
		// Editing a copy, or defaults when there are no settings, leaves the caller's settings
		// untouched if the dialog is cancelled.
		var currentSettings = settingsOriginal == null ? ShelfFullnessSettings.DefaultSettings() : new ShelfFullnessSettings(settingsOriginal);

		using (var window = new ShelfSettingsEditorWindow())
		using (var frameProvider = new ArchiveFrameProvider(settingsHost, window.zoneEditor.ArchiveVideoViewer))
		{
			var imageFinder = new ShelfImageFinder(frameProvider);
			var messageBoxService = new MessageBoxService(window);

			var dataContext = new ShelfFullnessEditorViewModel(currentSettings, channel, messageBoxService, imageFinder);

			window.DataContext = dataContext;

			window.Owner = AncestorHelper.FindActiveWindow();

			// Only an explicit OK returns a new PluginSettings built from the view model.
			// Cancelling or closing falls through and returns the original object.
			if (window.ShowDialog() == true)
			{
				PluginSettings newSettings = new PluginSettings();
				newSettings.channelSpecificSettings = dataContext.ToSettings();
				return newSettings;
			}
		}

		return settings;
	}

	public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
	{
		return SettingsCloner.Clone<object>(channelSpecificSettings);
	}

	public bool NeedFrameDecodingService()
	{
		return false;
	}

	public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
	{
		var settings = (ShelfFullnessSettings)channelSpecificSettings;

		var zones = settings.DetectionZones
			.Select(t => new VideoAnalystZone(t.Id, t.Name))
			.ToList();

		return zones;
	}

	#endregion
}
