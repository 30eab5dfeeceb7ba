/*
 * A tracker analyst plugin whose only own behaviour is reporting TrackerType.Local to TrackerBase;
 * its attributes supply a fixed GUID, a localized name key and a settings marker.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using System.Windows;
using Localization;

[Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
// имя плагина
[PluginGUILocalizedName("Tracker.Plugins.TrackerInternalPluginName")]
// Имеет дополнительные настройки
[PluginHasSettings]
// наследование от базового трекера
public class TrackerAnalystPlugin : TrackerBase
{
    protected override TrackerType GetTrackerType()
    {
        return TrackerType.Local;
    }
}
