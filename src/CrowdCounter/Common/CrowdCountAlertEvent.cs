/*
 * Defines an event carrying a zone name and a count. Its attributes tell the host how to localize
 * and save it, and they expose both fields over the HTTP API and ONVIF under the scene-too-crowded
 * topic.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using CrowdCounter.Common;
using Localization;
using Strings = Localization.Strings;

namespace CrowdCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    [Guid("43B38E36-DC99-41B7-98F2-1E4FFC7CE912")]
    [EventLocalizedName("Plugins.CrowdCounter.CrowdCountAlertEventName")]
    [EventSaveable(EventSaveMode.Temporary, "Crowd", EventGenerationFrequency.Medium)]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("65051ABD-6493-4078-A187-628A1E04FCEF")]
    [EventTreePath("EventTree.Analysers")]
    [EventIsUsedInHttpApi]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/nn:ObjectTracker/SceneTooCrowded")]
    public class CrowdCountAlertEvent : RawEvent
    {
        [EventFieldLocalizedName("Plugins.CrowdCounter.ZoneNameParamName")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldIsUsedInOnvif]
        [EventFieldIsUsedInHttpApi]
        public string ZoneName;

        [EventFieldLocalizedName("Plugins.CrowdCounter.ZoneCntParamName")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldIsUsedInOnvif]
        [EventFieldIsUsedInHttpApi]
        public int ZoneCnt;

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            // Builds the localized comment text, a colon, then the zone name in double quotes; a
            // null ZoneName gives empty quotes.
            return new Gardalor.Events.EventTextDescription(string.Format("{0}: \"{1}\"", Strings.Plugins.CrowdCounter.CrowdCountAlertEventNameComment, ZoneName));
        }

        public CrowdCountAlertEvent(string comment)
        {
            // Only Comment is set here; ZoneName stays null and ZoneCnt stays 0 until the caller
            // assigns them.
            Comment = comment;
        }
    }
}
