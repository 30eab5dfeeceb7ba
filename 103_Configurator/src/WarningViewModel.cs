/*
 * Builds a warning text for display from status and fire debug events. Three kinds of status event
 * are remembered by runtime type in a set that only grows. After every status event the text is
 * rebuilt from that set in a fixed order, one entry per kind. A fire debug event with a non-empty
 * debug string overwrites the text until the next status event rebuilds it. ClearWarning empties
 * the text but not the set, so the next status event brings the earlier entries back.
 */
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using SmokeFireDetectorLogic;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

// ReSharper disable once CheckNamespace
internal class SmokeFireWarningViewModel : BaseViewModel
{
    private readonly HashSet<Type> _reportedEventTypes;

    public SmokeFireWarningViewModel()
    {
        _reportedEventTypes = new HashSet<Type>();
    }

    public string WarningText
    {
        get { return NotifyPropertyGet(() => WarningText); }
        private set { NotifyPropertySet(() => WarningText, value); }
    }

    public void ClearWarning()
    {
        WarningText = String.Empty;
    }

    public void HandleStatusEvent(StatusEvent e)
    {
        var eType = e.GetType();

        // eType is the exact runtime type, so a subclass of these events is stored under its own
        // type and does not match the typeof checks below.
        if ((e is ModuleNotInstalledEvent) && !_reportedEventTypes.Contains(eType))
        {
            _reportedEventTypes.Add(eType);
        }
        if ((e is NnEngineNotInitializedEvent) && !_reportedEventTypes.Contains(eType))
        {
            _reportedEventTypes.Add(eType);
        }
        if ((e is GpuNotWorkingEvent) && !_reportedEventTypes.Contains(eType))
        {
            _reportedEventTypes.Add(eType);
        }

        string wrnText = String.Empty;

        if (_reportedEventTypes.Contains(typeof(ModuleNotInstalledEvent)))
        {
            wrnText += Strings.Plugins.NeuroLibFull + Environment.NewLine;
        }
        if (_reportedEventTypes.Contains(typeof(NnEngineNotInitializedEvent)))
        {
            wrnText += $"{Strings.Plugins.SmokeFireDetector.PluginName}{Environment.NewLine}{Strings.Plugins.NeuroLibShort}" + Environment.NewLine;
        }
        if (_reportedEventTypes.Contains(typeof(GpuNotWorkingEvent)))
        {
            wrnText += Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader + Environment.NewLine;
        }

        WarningText = wrnText;
    }

    public void HandleFireDebugEvent(FireDebugEvent e)
    {
        if (!String.IsNullOrEmpty(e?.DebugString))
        {
            // The "T" format gives the long time pattern of the current culture.
            WarningText = $"{e.EventTime.ToLocalTime():T}{Environment.NewLine}{e.DebugString}";
        }
    }
}
