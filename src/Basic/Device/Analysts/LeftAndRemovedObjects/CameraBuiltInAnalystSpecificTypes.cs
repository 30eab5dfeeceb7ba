/*
 * Declares two camera events, one for a left object and one for a removed object, plus the
 * description class for their analyst. Both events derive from
 * CameraBuiltInIntrusionDetectionEvent and pass their normalized area outline straight to it. Each
 * overrides GetDescription with a fixed two-part text that leaves the coordinates out. The
 * description class returns an AnalystGuids id, a name key and empty remarks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

namespace Basic.Device.Analysts.LeftAndRemovedObjects
{
    [Serializable]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "CameraLeftObject", EventGenerationFrequency.Infrequent)]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraLeftObjectDetectEvent")]
    [GardalorSerializable]
    [Guid("7ECC33DB-7255-4C6F-A416-F2030542BBD3")]
    [EventIsUsedInHttpApiAttribute]
    public class CameraBuiltInLeftObjectDetectionEvent : CameraBuiltInIntrusionDetectionEvent
    {
        /// <summary>
        /// The point list goes unchanged to the intrusion base constructor; this class adds no
        /// state of its own.
        /// </summary>
        public CameraBuiltInLeftObjectDetectionEvent(List<PointF> areaNormalizedCoordinates)
            : base(areaNormalizedCoordinates)
        {
        }

        /// <summary>
        /// Does not use the converter; joins the translated analyst label and the translated event
        /// label with ". ", so every left object event reads the same whatever its area.
        /// </summary>
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string builtInAnalystLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            string eventLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.LeftObjectDetection");

            return new Gardalor.Events.EventTextDescription(builtInAnalystLocalizedName + ". " + eventLocalizedName);
        }
    }

    [Serializable]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "CameraRemovedObject", EventGenerationFrequency.Infrequent)]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraRemovedObjectDetectEvent")]
    [GardalorSerializable]
    [Guid("96D0B58C-47F4-416C-8439-B822BD583C8C")]
    [EventIsUsedInHttpApiAttribute]
    public class CameraBuiltInRemovedObjectDetectionEvent : CameraBuiltInIntrusionDetectionEvent
    {
        /// <summary>
        /// Like the left object event, this constructor only forwards the outline to the base.
        /// </summary>
        public CameraBuiltInRemovedObjectDetectionEvent(List<PointF> areaNormalizedCoordinates)
            : base(areaNormalizedCoordinates)
        {
        }

        /// <summary>
        /// Same shape as the left object text, differing only in the second localization key, so
        /// the two events are told apart by that key alone.
        /// </summary>
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string builtInAnalystLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            string eventLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.RemovedObjectDetection");

            return new Gardalor.Events.EventTextDescription(builtInAnalystLocalizedName + ". " + eventLocalizedName);
        }
    }
}

public class LeftAndRemovedObjectsAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_LeftAndRemovedObjectsAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_LeftAndRemovedObjectsAnalystCommonId = AnalystGuids.AnalystId10;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.LeftAndRemovedObjectsAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
