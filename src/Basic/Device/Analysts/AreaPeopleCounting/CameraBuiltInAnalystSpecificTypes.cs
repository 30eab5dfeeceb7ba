/*
 * Declares an alarm event type for area people counting and a description class for the matching
 * camera analyst. The event takes an area number and an AreaPeopleCountingAlarmType, keeps the
 * enum as an int, and turns both into text through GetLocalizedSpecificDescription. The
 * description class only returns fixed values: an AnalystGuids id, a name localization key and
 * empty remarks.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AreaPeopleCounting
{
    [Serializable]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "AreaPeopleCountingAlarm", EventGenerationFrequency.Infrequent)]
    [EventIsUsedInHttpApiAttribute]
    [Guid("59024F01-B189-4BF2-AE01-1EFE7734ED9F")]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.AreaPeopleCountingAlarmEvent")]
    public class CameraBuiltInAreaPeopleCountingAlarmEvent : CameraBuiltInAnalystEvent
    {
        /// <summary>
        /// Holds the AreaPeopleCountingAlarmType value cast to int; the constructor does the cast
        /// and GetLocalizedSpecificDescription casts it back, so any stored int is described as
        /// that enum.
        /// </summary>
        [EventEnumDescriptionForIntField(typeof(AreaPeopleCountingAlarmType))]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.AlarmType")]
        [EventFieldIsUsedInHttpApiAttribute]
        public int AlarmType;

        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldIsUsedInHttpApiAttribute]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.AreaId")]
        public int AreaId;

        public CameraBuiltInAreaPeopleCountingAlarmEvent(int areaId, AreaPeopleCountingAlarmType alarmType)
        {
            AreaId = areaId;
            AlarmType = (int)alarmType;
        }

        /// <summary>
        /// Puts the enum description first, then a space and AreaId; for a description text D and
        /// AreaId 3 the result is "D 3".
        /// </summary>
        protected override string GetLocalizedSpecificDescription()
        {
            string alarmTypeString = EnumDescriptionProvider.GetEnumDescription((AreaPeopleCountingAlarmType)AlarmType);
            return string.Format("{0} {1}", alarmTypeString, AreaId);
        }
    }
}

public class AreaPeopleCountingAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_AreaPeopleCountingAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_AreaPeopleCountingAnalystCommonId = AnalystGuids.AnalystId9;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.AreaPeopleCountingAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
