/*
 * Declares two event types tied to a camera's object counter and the description class for that
 * analyst. The alarm event has no fields and describes itself with one fixed localized string. The
 * second event only carries a list of strings handed to its constructor and is marked with
 * EventNotUseInScenarios. The description class returns an AnalystGuids id, a name key and empty
 * remarks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.InformationStrings
{
    [Serializable]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "CameraObjectCounter", EventGenerationFrequency.Infrequent)]
    [Guid("5A692F4D-BF82-49CD-AE72-5DE4660B8BFB")]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraObjectCounterAlarmEvent")]
    [EventIsUsedInHttpApiAttribute]
    public class CameraBuiltInObjectCounterAlarmEvent : CameraBuiltInAnalystEvent
    {
        protected override string GetLocalizedSpecificDescription()
        {
            return LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.ObjectCounterAlarm");
        }
    }

    [Serializable]
    [Guid("02F33C89-DC54-4D29-B271-D854AE4C6837")]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    public class CameraBuiltInUpdatingInformationStringsEvent : RawEvent
    {
        /// <summary>
        /// Stores the caller's list reference as is, so later changes to that list are seen through
        /// DisplayingStings, and a null argument stays null.
        /// </summary>
        public CameraBuiltInUpdatingInformationStringsEvent(List<string> displayingStings)
        {
            DisplayingStings = displayingStings;
        }

        public List<string> DisplayingStings
        {
            get;
        }
    }
}

public class ObjectCounterAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_ObjectCounterAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_ObjectCounterAnalystCommonId = AnalystGuids.AnalystId12;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.ObjectCounterAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
