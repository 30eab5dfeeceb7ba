/*
 * Declares two people counting events and the description class for that camera analyst. The alarm
 * event stores a PeopleCountingAlarmType as an int and describes itself with that enum's
 * description alone. The counters event carries four count and flag pairs (entered, exited,
 * capacity and total) in readonly fields fixed by its one constructor, and is marked
 * EventNotUseInScenarios. The description class returns an AnalystGuids id, a name key and empty
 * remarks.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.PeopleCounting
{
    [Serializable]
    [Guid("BBE8396F-C938-4699-901B-C012F3F62086")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [GardalorSerializable]
    [EventIsUsedInHttpApiAttribute]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "CameraPeopleCountingAlarm", EventGenerationFrequency.Infrequent)]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraPeopleCountingAlarmEvent")]
    public class CameraBuiltInPeopleCountingAlarmEvent : CameraBuiltInAnalystEvent
    {
        [EventEnumDescriptionForIntField(typeof(PeopleCountingAlarmType))]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldIsUsedInHttpApiAttribute]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.AlarmType")]
        public int AlarmType;

        /// <summary>
        /// Casts the enum to int for storage; GetLocalizedSpecificDescription casts it back.
        /// </summary>
        public CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType alarmType)
        {
            AlarmType = (int)alarmType;
        }

        /// <summary>
        /// Unlike the area version, the text has no area number: it is only the enum description of
        /// AlarmType.
        /// </summary>
        protected override string GetLocalizedSpecificDescription()
        {
            return EnumDescriptionProvider.GetEnumDescription((PeopleCountingAlarmType)AlarmType);
        }
    }

    [Serializable]
    [Guid("B0F9B37C-2045-42F1-BDF8-29CFD8B880A5")]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    public class CameraBuiltInPeopleCountersUpdatedEvent : RawEvent
    {
        /// <summary>
        /// Readonly fields, so an instance's counts can't change after construction; a new event is
        /// needed for each update.
        /// </summary>
        public readonly int EnteredPeopleCount;
        public readonly bool IsEnteredPeopleAlarm;
        public readonly int ExitedPeopleCount;
        public readonly bool IsExitedPeopleAlarm;
        public readonly int CapacityCount;
        public readonly bool IsCapacityAlarm;
        public readonly int TotalPeopleCount;
        public readonly bool IsTotalPeopleAlarm;

        /// <summary>
        /// Arguments alternate count then flag in the order entered, exited, capacity, total;
        /// neighbouring ints or bools swapped at a call site would compile and silently mislabel
        /// values.
        /// </summary>
        public CameraBuiltInPeopleCountersUpdatedEvent(int enteredPeopleCount, 
                                                       bool isEnteredPeopleAlarm, 
                                                       int exitedPeopleCount, 
                                                       bool isExitedPeopleAlarm, 
                                                       int capacityCount,
                                                       bool isCapacityAlarm,
                                                       int totalPeopleCount,
                                                       bool isTotalPeopleAlarm)
        {
            EnteredPeopleCount      = enteredPeopleCount;
            IsEnteredPeopleAlarm    = isEnteredPeopleAlarm;
            ExitedPeopleCount       = exitedPeopleCount;
            IsExitedPeopleAlarm     = isExitedPeopleAlarm;
            CapacityCount           = capacityCount;
            IsCapacityAlarm         = isCapacityAlarm;
            TotalPeopleCount        = totalPeopleCount;
            IsTotalPeopleAlarm      = isTotalPeopleAlarm;
        }
    }
}

public class PeopleCountingAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>
    /// Fields come first in this class, unlike its siblings, with no effect on behavior; the id is
    /// AnalystGuids.AnalystId8.
    /// </summary>
    private readonly Guid m_PeopleCountingAnalystCommonId = AnalystGuids.AnalystId8;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.PeopleCountingAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;

    public override Guid GetAnalystId()
    {
        return m_PeopleCountingAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }
}
