/*
 * Time filter presets; Zero, the default, is described as no time filter, and the others reuse
 * heat map decay labels.
 */
using System.ComponentModel;

namespace FaceRecognition.Settings
{
	public enum FaceTimePreset
	{
	    [Description("FaceRecognitionPlugin.SettingsWindow.NoTimeFilter")]
		Zero,
        [Description("Plugins.HeatMaps.GUI.Decay5Sec")]
        FiveSeconds,
        [Description("Plugins.HeatMaps.GUI.Decay30Sec")]
        ThirtySeconds,
        [Description("Plugins.HeatMaps.GUI.Decay1Min")]
        OneMinute
	}
}
