/*
 * Plugs the fish-eye feature into the host. FishEyePlugin registers the analyst client, and a
 * real-time visualizer tied to that client's GUID. FishEyeAnalystClient edits per-channel settings
 * in a modal dialog. The client defines no zones and asks for no frame decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using FishEye;
using FishEye.Client.GUI;



[PluginHasSettings]
[Guid ( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" )]
[PluginGUILocalizedNameAttribute ( "Plugins.FishEye.FishEyePluginName" )]
public class FishEyeAnalystClient : IVideoAnalystClient
{
	public PluginSettings SetSettings ( Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet )
	{
		// This is a direct cast, so channel settings of another type throw, and a null value falls
		// back to defaults.
		var serverSettings = (FishEyeSettings)settings.channelSpecificSettings;

		// Editing a copy leaves the caller's settings untouched if the dialog is cancelled.
		serverSettings = serverSettings == null
			? FishEyeSettings.DefaultSettings ()
			: new FishEyeSettings (serverSettings);

		// A view center at the origin counts as unset and is replaced with the default.
		if (serverSettings.ViewCenter == new Point (0, 0))
			serverSettings.ViewCenter = FishEyeSettings.DefaultSettings ().ViewCenter;

		var configVm = new FishEyeSettingsViewModel (serverSettings);

		// The active window, if there is one, becomes the dialog's owner so the dialog stays above
		// it.
		using (var form = new FishEyeSettingsEditor (channel)
		{
			DataContext = configVm,
			Owner = Application.Current?.Windows.OfType<Window> ().SingleOrDefault (x => x.IsActive)
		})
		{
			// Only an explicit OK (true) produces new settings, keeping the general part and
			// taking the channel part from the view model; cancel or close returns the original
			// object.
			if (form.ShowDialog () == true)
				return new PluginSettings
				{
					generalSettings = settings.generalSettings,
					channelSpecificSettings = configVm.CreateSettings ()
				};
		}

		return settings;
	}

	public object GetChannelSpecificSettingsCopy ( object channelSpecificSettings )
	{
		return SettingsCloner.Clone<object> ( channelSpecificSettings );
	}

	public bool NeedFrameDecodingService() => false;
	

	public List<VideoAnalystZone> GetZones ( object channelSpecificSettings )
	{
		return new List<VideoAnalystZone>();
	}
}

[Guid ( "46FE80F0-79C3-4EEC-9CDD-DA43B63EF096" )]
internal class FishEyePlugin : IPlugin
{
	public Guid Id { get { return new Guid("46FE80F0-79C3-4EEC-9CDD-DA43B63EF096"); } }
	public string Name { get { return "FishEye"; } }
	public string Vendor {get { return "Contoso"; } }

	public void Initialize ( IPluginHost host )
	{
		host.RegisterAnalystClient ( typeof ( FishEyeAnalystClient ) );
		// The visualizer is bound to the analyst client through the GUID from the client's Guid
		// attribute.
		var baseForPlugins = new List<Guid> {typeof ( FishEyeAnalystClient ).GUID};
		host.RegisterRTVisualizer ( typeof ( FishEyeVisualizerPlugin ), baseForPlugins );
	}
}
