/*
 * Four corner positions that run clockwise from top-left, each tagged with a localization key as
 * its Description.
 */
using System;
using System.ComponentModel;

namespace PosTerminalPlugin.Visualization.VisualizerParams
{
	[Serializable]
	[GardalorSerializable]
	enum Position
	{
		[Description("Plugins.Integration.PosTerminal.Settings.Position.TopLeft")]
		TopLeft,

		[Description("Plugins.Integration.PosTerminal.Settings.Position.TopRight")]
		TopRight,

		[Description("Plugins.Integration.PosTerminal.Settings.Position.BottomRight")]
		BottomRight,

		[Description("Plugins.Integration.PosTerminal.Settings.Position.BottomLeft")]
		BottomLeft
	}
}
