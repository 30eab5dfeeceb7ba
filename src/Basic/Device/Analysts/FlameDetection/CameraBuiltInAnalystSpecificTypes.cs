/*
 * Declares the event type for a flame detection from a camera's built-in analyst and the
 * description class that identifies that analyst. The event carries no fields of its own, and its
 * specific text is one fixed localized string. The description class returns an AnalystGuids id, a
 * name key and empty remarks.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.FlameDetection
{
    [Serializable]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "CameraFlameDetection", EventGenerationFrequency.Infrequent)]
    [EventIsUsedInHttpApiAttribute]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [GardalorSerializable]
    [Guid("E24BB134-4143-4352-A0EA-426B0DF0F433")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraFlameDetectionEvent")]
    public class CameraBuiltInFlameDetectionEvent : CameraBuiltInAnalystEvent
    {
        /// <summary>
        /// Ignores any event state and always returns the translation of the same localization key.
        /// </summary>
        protected override string GetLocalizedSpecificDescription()
        {
            return LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.FlameDetected");
        }
    }
}

public class FlameDetectionAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_FlameDetectionAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_FlameDetectionAnalystCommonId = AnalystGuids.AnalystId11;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.FlameDetectionAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
