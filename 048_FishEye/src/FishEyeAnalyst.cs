/*
 * Video analyst plug-in whose analysis hooks do nothing and which reports that parallel analysis
 * is allowed. EditSettings takes the channel's FishEyeSettings, or defaults, and shows a modal
 * editor owned by the active window. It keeps the editor's result only when the dialog returns
 * true, and returns it alongside the unchanged general settings.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using FishEye;
using FishEye.GUI;

[Guid("A20F7DEA-F95E-4259-854D-85A2CC3D63D2")]
[PluginGUILocalizedName("Plugins.FishEye.FishEyePluginName")]
[PluginHasSettings]
public class FishEyeAnalyst : VideoAnalyst
{
	public override bool AllowsParallelAnalysis
	{
		get { return true; }
	}

	public override void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment dispatch) {}

	public override void Process(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage) {}

	public override void Reset() {}

	public override PluginSettings EditSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings existingSettings)
	{
		FishEyeSettings serverSettings = existingSettings.channelSpecificSettings as FishEyeSettings ?? FishEyeSettings.DefaultSettings();

		// A centre of exactly (0,0) is treated as unset and replaced by the default centre before
		// editing.
		if (serverSettings.ViewCenter == new System.Windows.Point(0.0, 0.0))
			serverSettings.ViewCenter = FishEyeSettings.DefaultSettings().ViewCenter;

		using (FishEyeSettingsEditor settingsWindow = new FishEyeSettingsEditor(channelId, serverSettings))
		{
			settingsWindow.Owner = System.Windows.Application.Current?.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive);

			settingsWindow.ShowDialog();

			bool? result = settingsWindow.DialogResult;

			if (result.GetValueOrDefault() == true && result.HasValue)
				serverSettings = settingsWindow.EditorContext;
		}

		return new PluginSettings
		{
			generalSettings = existingSettings.generalSettings,
			channelSpecificSettings = serverSettings
		};
	}
}
