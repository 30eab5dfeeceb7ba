/*
 * Defines the event record that the host saves and indexes under "biostar2events". Its fields are
 * exposed to scenarios by indexes 0 to 11, and the two integer codes are kept apart from the text
 * fields. GetDescription builds a localized text of two parts. The first line always names the
 * event and its type. The second line is added only when a user, door or device name is present.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Alarus.Serialization;
using Localization;
using LocalizationEnumExtensions = EnumLocalizationExtensions;
using CalneTia.Biostar;
using BiostarStrings = Localization.Strings.Plugins.Integration.Biostar2;

namespace CalneTia
{
    [System.AlarusSerializable]
    [Serializable]
    [Guid("E3E8F691-078D-450E-901E-88CE1AA02B09")]
    [EventLocalizedName("Plugins.Integration.Biostar2.Events.EventName")]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [EventSaveable(EventSaveMode.SaveAndIndexate, "biostar2events")]
    public class BiostarRawEvent : RawEvent
    {
        /// <summary>
        /// Read as a BiostarEventType value when the code is defined in that enum; otherwise the
        /// description reports an unknown event.
        /// </summary>
        [EventEnumDescriptionForIntField(typeof (BiostarEventType))]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.EventTypeCode")]        
        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 0)]
        public int EventTypeCode;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 1)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.EventTypeDescription")]
        public string EventTypeDescription;
        
        /// <summary>
        /// Stored and usable in scenarios but, unlike the other fields, it has no localized field
        /// name.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 2)]
        public string Index;

        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.DeviceId")]
        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 3)]
        public string DeviceId;

        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.DeviceName")]
        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 4)]
        public string DeviceName;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 5)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.DoorId")]
        public string DoorId;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 6)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.DoorName")]
        public string DoorName;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 7)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.UserId")]
        public string UserId;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 8)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.UserName")]
        public string UserName;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 9)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.UserGroupId")]
        public string UserGroupId;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 10)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.UserGroupName")]
        public string UserGroupName;

        [EventFieldSaveableOrScenariesUsable(scenariePropertyIndex: 11)]
        [EventFieldLocalizedName("Plugins.Integration.Biostar2.Events.EventTypeNumberCode")]
        public int EventTypeNumberCode;

        /// <summary>
        /// Joins the header from GetEventDescription and, when it is not empty, the details from
        /// GetEventDetailsString, each followed by a line break. For example, an event with only a
        /// door name yields two lines, while one with no names yields just the header line.
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var eventDescription = GetEventDescription();
            var eventDetails = GetEventDetailsString();
            var descriptionResult = new StringBuilder();
            descriptionResult.AppendLine(eventDescription);

            if (!string.IsNullOrEmpty(eventDetails))
                descriptionResult.AppendLine(eventDetails);
            
            var result = new EventTextDescription(descriptionResult.ToString());

            return result;
        }

        private string GetEventDescription()
        {
            var result = new StringBuilder();
            result.Append($"{BiostarStrings.Events.EventName}. ");

            string eventTypeStr;
            // The check is needed because casting an int to an enum succeeds for any value, so an
            // unknown code would otherwise reach the localization lookup as an undefined member.
            if (Enum.IsDefined(typeof (BiostarEventType), EventTypeCode))
            {
                var eventType = (BiostarEventType)EventTypeCode;
                eventTypeStr = LocalizationEnumExtensions.GetLocalizedDescription(eventType);
            } else
            {
                eventTypeStr = BiostarStrings.EventTypes.UNKNOWN_EVENT;
            }

            result.Append($"{BiostarStrings.Events.UnifiedLog.EventType}: {eventTypeStr}");

            return result.ToString();
        }

        /// <summary>
        /// Appends "label: value. " for user, door and device in that order and skips empty or null
        /// names. With only DoorName "Main" set, the result is the door label, then ": Main. ",
        /// including the trailing space. With all three names empty, it returns an empty string.
        /// </summary>
        private string GetEventDetailsString()
        {
            var result = new StringBuilder();

            if (!string.IsNullOrEmpty(UserName))
                result.Append($"{BiostarStrings.Events.UnifiedLog.UserName}: {UserName}. ");

            if (!string.IsNullOrEmpty(DoorName))
                result.Append($"{BiostarStrings.Events.UnifiedLog.Door}: {DoorName}. ");
            
            if (!string.IsNullOrEmpty(DeviceName))
                result.Append($"{BiostarStrings.Events.UnifiedLog.Device}: {DeviceName}. ");

            return result.ToString();
        }
    }
}
