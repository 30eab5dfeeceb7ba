using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Database;
using Gardalor.GUI;
using Gardalor.Media;
using Gardalor.Report;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SDK.Archiving;
using Gardalor.SDK.GUI;
using Tracker.Plugins;

/// <summary>
/// Плагин для настройки внутреннего плагина подсчета людей
/// </summary>
[PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")]
[PluginHasSettings]
[Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
public class PeopleCountingClient : AnalystClientBase {

	/// <summary>
	/// Клиентский элемент для настройки плагина
	/// </summary>
	protected override ISettingsChannelControl CreateSettingsControl() {
		// A new control is created on every call.
		return new SettingsChannelControlPC();
	}
}
