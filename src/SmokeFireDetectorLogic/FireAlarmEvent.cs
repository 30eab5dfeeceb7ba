/*
 * Fire-detection event carrying the frame rectangle where fire was found. Its attributes publish
 * it to the HTTP API and to ONVIF as tns1:VideoAnalytics/FireDetected, distribute it to the
 * archive server and save it with frames and preview under the SmokeDetector category.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using JetBrains.Annotations;

namespace SmokeFireDetectorLogic
{
    /// <summary> Событие обнаружения огня на видео. </summary>
    [GuidAttribute("BCAD095A-F2B0-4C20-A7F0-88EE5DA703B1")]
    [Serializable]
    [EventSource("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
    [EventIsUsedInHttpApi]
    [DistributeEventOnArchiveServer(true, false)]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/FireDetected")]
    [EventSaveable(mode: EventSaveMode.FramesAndPreview, category: "SmokeDetector")]
    [GardalorSerializable]
    [EventTreePath("EventTree.Analysers", "Plugins.SmokeFireDetector.PluginName")]
    [EventLocalizedName("Plugins.SmokeFireDetector.FireEventName")]
    public class FireAlarmEvent : RectContainingEvent
    {
        public FireAlarmEvent(Rect smokeZoneFrame)
        {
            Rect = smokeZoneFrame;
        }

        [NotNull]
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // The text is always the same localized fire comment; neither the converter nor Rect
            // is used.
            return new EventTextDescription(string.Format(Localization.Strings.Plugins.SmokeFireDetector.FireEventComment));
        }
    }
}
