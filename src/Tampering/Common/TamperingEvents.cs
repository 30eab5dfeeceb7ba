/*
 * Defines three event types derived from RawEvent that share one EventSource Guid and one
 * localized name key. TamperingAlertEvent carries a comment and the detected TamperingType. Its
 * attributes mark it for alarms by default, metadata saving, ONVIF topics and the HTTP API.
 * TamperingOnScreenEvent and TamperingNoAlertEvent carry only a comment and are excluded from
 * scenarios.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tampering.Common
{
    [Serializable]
    [Guid("1EA1D5E9-5D33-4BFC-8C29-C934B0DBCEFB")]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Tampering.EventName")]
    [EventTreePath("EventTree.Analysers")]
    [EventGeneratesAlarmByDefault]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSaveable(EventSaveMode.SaveMetadata, "Tampering", EventGenerationFrequency.Low)]
    [EventSource("37EA4B56-949B-4AB7-B8A7-80EB116BF56D")]
    [EventIsUsedInOnvif(
        "tns1:VideoSource/ImageTooBlurry/AnalyticsService",
        "tns1:VideoSource/ImageTooDark/AnalyticsService",
        "tns1:VideoSource/ImageTooBright/AnalyticsService",
        "tns1:VideoSource/GlobalSceneChange/AnalyticsService")]
    [EventIsUsedInHttpApi]
    public class TamperingAlertEvent : RawEvent
    {
        /// <summary>
        /// Flags value naming the detectors that fired; it is readonly, so only the constructor
        /// sets it.
        /// </summary>
        [EventFieldIsUsedInOnvif]
        public readonly TamperingType TamperingType;

        public TamperingAlertEvent(string comment, TamperingType tamperingType)
        {
            // Comment is inherited from RawEvent and is assigned unchanged, null included.
            Comment = comment;
            TamperingType = tamperingType;
        }

        /// <summary>
        /// The converter, the comment and TamperingType are all ignored here, so every alert event
        /// gets the same localized description text.
        /// </summary>
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            return new Gardalor.Events.EventTextDescription(Localization.Strings.Plugins.Tampering.TamperingDetectedEventComment);
        }
    }

    [Serializable]
    [Guid("8EBF631A-4372-42D7-A08A-F49C9C4808DA")]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    [EventLocalizedName("Plugins.Tampering.EventName")]
    [EventNotUseInScenarios]
    [EventSource("37EA4B56-949B-4AB7-B8A7-80EB116BF56D")]
    public class TamperingOnScreenEvent : RawEvent
    {
        /// <summary>
        /// Stores only the comment; unlike the alert event, no detector type is recorded.
        /// </summary>
        public TamperingOnScreenEvent(string comment)
        {
            Comment = comment;
        }
    }

    [Serializable]
    [Guid("F2A10942-6A3C-4DDA-B885-2B5AAB5E158B")]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    [EventLocalizedName("Plugins.Tampering.EventName")]
    [EventNotUseInScenarios]
    [EventSource("37EA4B56-949B-4AB7-B8A7-80EB116BF56D")]
    public class TamperingNoAlertEvent : RawEvent
    {
        /// <summary>
        /// Same shape as TamperingOnScreenEvent, differing only in its Guid and class identity.
        /// </summary>
        public TamperingNoAlertEvent(string comment)
        {
            Comment = comment;
        }
    }
}
