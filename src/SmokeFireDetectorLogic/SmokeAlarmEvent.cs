/*
 * Defines the smoke-detection event, which matches the fire event except for its GUID, its ONVIF
 * topic tns1:VideoAnalytics/SmokeDetected and its localized strings. It also defines
 * SmokeFireBaseEvent, which pairs a rectangle with a DetectorState. The base event has no
 * GuidAttribute or EventSource and is not among the types registered in the plugin's Initialize.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using JetBrains.Annotations;

namespace SmokeFireDetectorLogic
{
    /// <summary> Событие обнаружения дыма на видео. </summary>
    [GuidAttribute("78B29013-A3E3-4050-A43F-52CBFCE25E61")]
    [Serializable]
    [EventSource("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
    [EventIsUsedInHttpApi]
    [DistributeEventOnArchiveServer(true, false)]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/SmokeDetected")]
    [EventSaveable(mode: EventSaveMode.FramesAndPreview, category: "SmokeDetector")]
    [GardalorSerializable]
    [EventTreePath("EventTree.Analysers", "Plugins.SmokeFireDetector.PluginName")]
    [EventLocalizedName("Plugins.SmokeFireDetector.SmokeEventName")]
    public class SmokeAlarmEvent : RectContainingEvent
    {
        public SmokeAlarmEvent(Rect smokeZoneFrame)
        {
            Rect = smokeZoneFrame;
        }

        [NotNull]
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // As with the fire event, the description is fixed localized text; the converter and
            // Rect play no part.
            return new EventTextDescription(string.Format(Localization.Strings.Plugins.SmokeFireDetector.SmokeEventComment));
        }
    }
}

namespace SmokeFireDetectorLogic
{
    /// <summary> Событие с обнаруженным состоянием сцены. </summary>
    [Serializable]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public class SmokeFireBaseEvent : RectContainingEvent
    {
        /// <summary> Обнаруженное состояние сцены. </summary>
        private readonly DetectorState _state;

        public DetectorState State => _state;

        /// <param name="smokeZoneFrame"> Область (кадра), где было обнаружено возгорание. </param>
        /// <param name="state"> Обнаруженное состояние сцены. </param>
        public SmokeFireBaseEvent(Rect smokeZoneFrame, DetectorState state) : base()
        {
            Rect = smokeZoneFrame;
            // State has no setter, so it is fixed at construction, and a different scene state
            // needs a new event.
            _state = state;
        }
    }
}
