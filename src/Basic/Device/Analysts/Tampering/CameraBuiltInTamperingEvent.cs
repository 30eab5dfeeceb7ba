/*
 * Tampering event from the camera's built-in detector, carrying the tampering kind as an int
 * field. GetDescription uses the same localized header as the other built-in analyst events and
 * appends the enum's text. It derives from RawEvent directly, not from CameraBuiltInAnalystEvent.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.Tampering
{
    /// <summary>
    /// События, обнаруженные детектором забирания данных
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("CF02A622-6DB1-4763-B990-B40EC13DF5C8")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraTamperingEvent")]
    [EventSaveable(EventSaveMode.Date | EventSaveMode.Camera, "CameraTampering")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    public class CameraBuiltInTamperingEvent : RawEvent
    {
        /// <inheritdoc />
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string header = "Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst".ToLocalizedString();

            // The stored int is cast back to TamperingType and turned into text by
            // EnumDescriptionOrValueAsString.
            string typeString  = ((TamperingType) TamperingType).EnumDescriptionOrValueAsString();

            return new Gardalor.Events.EventTextDescription($@"{header}. {typeString}");
        }

        public CameraBuiltInTamperingEvent(TamperingType tamperingType)
        {
            // Kept as an int rather than the enum; the attributes on the field tie it back to
            // TamperingType for saving and the HTTP API.
            this.TamperingType = (int)tamperingType;
        }

        [EventEnumDescriptionForIntField(typeof(TamperingType))]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.TamperingType")]
        [EventFieldIsUsedInHttpApi]
        public readonly int TamperingType;
    }
}
