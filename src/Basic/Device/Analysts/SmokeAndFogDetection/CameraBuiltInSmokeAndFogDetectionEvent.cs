/*
 * Signals fog detected by the camera's built-in analyst. The event carries no data, and its
 * attributes mark it for the event tree, KeepForever saving under "CameraFogDetection" and the
 * HTTP API.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.SmokeAndFogDetection
{
    [Serializable]
    [EventSaveable(EventSaveMode.KeepForever, "CameraFogDetection")]
    [EventIsUsedInHttpApi]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraFogDetectionEvent")]
    [Guid("C75D7331-8ED2-4AEA-A2D5-2BF02B974BCE")]
    public class CameraBuiltInSmokeAndFogDetectionEvent : RawEvent
    {
        // The text is the localized built-in analyst caption, a period and the localized
        // fog-detected caption. The converter is not used.
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var typeCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.FogDetected");
            return new EventTextDescription(analyticCaption + ". " + typeCaption);
        }
    }
}
