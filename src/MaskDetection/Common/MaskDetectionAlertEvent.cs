/*
 * Alert event raised with the rectangle of a detected object. Its attributes save it as a snapshot
 * marker and autocreated alert, expose it in the HTTP API and list it under analysers.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("657129CA-CA95-4C20-8869-40E8FC910F50")]
    [EventLocalizedName("Plugins.MaskDetection.ViolationTitle")]
    [EventTreePath("EventTree.Analysers")]
    [EventSaveable(EventSaveMode.SnapshotMarker|EventSaveMode.AutocreatedAlert, "MaskDetection", EventGenerationFrequency.VeryLow)]
    [EventIsUsedInHttpApi]
    [EventSource("2C3CA5DE-0BDA-41E5-AF97-8E226BA4E444")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public sealed class MaskDetectionAlertEvent : RectContainingEvent
    {
        public MaskDetectionAlertEvent(Rect objRect)
        {
            // Rect is inherited from RectContainingEvent.
            Rect = objRect;
        }

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            // The text is always the same localized violation title, whatever the converter or
            // rectangle.
            return new Gardalor.Events.EventTextDescription(global::Localization.Strings.Plugins.MaskDetection.ViolationTitle);
        }
    }
}
