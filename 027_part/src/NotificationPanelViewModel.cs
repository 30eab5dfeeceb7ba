/*
 * Collects the kinds of status events seen so far and rebuilds the warning text from them on every
 * update. Three event types are recorded in a set, and nothing is ever removed, so a warning stays
 * for the life of the view model. Any other event type leaves the set unchanged but still rebuilds
 * the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using GUISDK.Helpers;
using InteractiveSearch.Common.Events.StatusEvents;
using Localization;
using Strings = Localization.Strings;
using Environment = System.Environment;


class NotificationPanelViewModel : BaseViewModel
{
    readonly HashSet<Type> _statusCodes;

    public NotificationPanelViewModel()
    {
        _statusCodes = new HashSet<Type>();
    }

    public String WarningText
    {
        get => NotifyPropertyGet(() => WarningText);
        private set => NotifyPropertySet(() => WarningText, value);
    }

    public void UpdateWarnings(StatusEvent statusEvent)
    {
        // A null `statusEvent` throws here before any type test is made.
        var statusEventType = statusEvent.GetType();

        if (statusEvent is ModuleNotInstalledEvent)
        {
            // The set already ignores duplicates, so `Add` on a type that is already present
            // changes nothing.
            if (!_statusCodes.Contains(statusEventType))
            {
                _statusCodes.Add(statusEventType);
            }
        }

        if (statusEvent is NnEngineNotInitializedEvent)
        {
            if (!_statusCodes.Contains(statusEventType))
            {
                _statusCodes.Add(statusEventType);
            }
        }

        if (statusEvent is GpuNotWorkingEvent)
        {
            if (!_statusCodes.Contains(statusEventType))
            {
                _statusCodes.Add(statusEventType);
            }
        }

        // Only the first segment has no leading newline. For example, if only the GPU event has
        // been seen, the text starts with a newline followed by the GPU header.
        var warningText = String.Empty;
        if (_statusCodes.Contains(typeof(ModuleNotInstalledEvent)))
        {
            warningText += Strings.Plugins.NeuroLibFull;
        }

        if (_statusCodes.Contains(typeof(NnEngineNotInitializedEvent)))
        {
            warningText += $"{Environment.NewLine}{Strings.Tracker.Visualisator.NNEngineErrorHeader}{Environment.NewLine}{Strings.FaceRecognitionPlugin.Visualiser.NNEngineError}";
        }

        if (_statusCodes.Contains(typeof(GpuNotWorkingEvent)))
        {
            warningText += $"{Environment.NewLine}{Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader}";
        }
       
        WarningText = warningText;
    }
}
