/*
 * Audio-detection event from a camera's built-in analyst. It stores the kind of detection as an
 * int field that can be saved and used through the HTTP API. Its text description is the analyst
 * label followed by the localized description of that kind.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AudioDetection
{
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAudioDetectEvent")]
	[EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventSaveable(EventSaveMode.DataStorage | EventSaveMode.ScenariesEnable, "CameraAudioDetect", EventGenerationFrequency.NotPeriodically)]
	[Guid("AAE701A7-CE63-4465-834F-9D794439194B")]
	[EventIsUsedInHttpApi]
	[GardalorSerializable]
	[Serializable]
	public class CameraBuiltInAudioDetectionEvent : RawEvent
	{
		[EventEnumDescriptionForIntField(typeof(AudioDetectionType))]
		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.AudioDetectionType")]
		[EventFieldSaveableOrScenariesUsable(0, false, true)]
		[EventFieldIsUsedInHttpApi]
		public readonly int AudioDetectionType;

		public CameraBuiltInAudioDetectionEvent(AudioDetectionType audioDetectionType) : base()
		{
			// The enum is stored as an int so the field holds a plain value. GetDescription casts
			// it back.
			AudioDetectionType = (int)audioDetectionType;
		}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
            string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            // The int is cast back to AudioDetectionType to get its localized text. The result
            // reads "<analyst text>. <detection type text>".
            string detectionTypeText = EnumDescriptionProvider.GetLocalizedDescription((AudioDetectionType)AudioDetectionType);

            return new EventTextDescription(
                analystText + ". " + detectionTypeText);
		}
	}
}
