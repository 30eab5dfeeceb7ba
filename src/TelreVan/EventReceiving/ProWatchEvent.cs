/*
 * Turns a received PwEvent into a serializable server event whose fields are flattened into
 * strings, ints and flags, and renders it as localized text. The constructor copies each value,
 * tolerating a missing logical device, badge or card. GetDescription starts with an alarm or plain
 * event name, then the Add helpers append one "label: value" line per non-empty field in a fixed
 * order: event, device, hardware, card owner, flags and message. Finally it trims the trailing
 * line break.
 */
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using TelreVan.ProWatchDataObjects;
using Localization;
using Strings = Localization.Strings;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TelreVan.EventReceiving
{
    /// <summary>
    /// These attributes register the type with the event system; the field-level attributes below
    /// number the stored fields from 0 to 12 in declaration order.
    /// </summary>
    [Serializable]
    [EventSaveable(EventSaveMode.UseDefaultSaving, "prowatchevents", EventGenerationFrequency.Normal)]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [Guid("84B91753-5AF1-4685-ABBF-DE5C3BA838AA")]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Integration.HoneywellProWatch.Events.EventName")]
    internal class ProWatchEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.EventDescription")]
        private readonly string eventDescription;

        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.EventTypeDescription")]
        private readonly string eventTypeDescription;

        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.EventCode")]
        private readonly int eventCode;

        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.DeviceDescription")]
        private readonly string deviceDescription;

        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.DeviceLocation")]
        private readonly string deviceLocation;

        /// <summary>
        /// Stored as an int, and the attribute ties it to PwCategory so the value can be described
        /// by name.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.HardwareType")]
        [EventEnumDescriptionForIntField(typeof(PwCategory))]
        private readonly int hardwareType;

        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.HardwareId")]
        private readonly string hardwareId;

        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.CardOwner")]
        private readonly string cardOwnerFullName;

        [EventFieldSaveableOrScenariesUsable(8, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.CardNumber")]
        private readonly string cardNumber;

        /// <summary>
        /// Holds a PwCardStatus value as an int; PwCardStatus.None stands for no card.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(9, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.CardStatus")]
        [EventEnumDescriptionForIntField(typeof(PwCardStatus))]
        private readonly int cardStatus;

        [EventFieldSaveableOrScenariesUsable(10, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.EventMessage")]
        private readonly string eventMessage;

        [EventFieldSaveableOrScenariesUsable(11, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.IsAlarmEvent")]
        private readonly bool isAlarmEvent;

        [EventFieldSaveableOrScenariesUsable(12, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.HoneywellProWatch.Events.IsReturnToNormalStateEvent")]
        private readonly bool isReturnToNormalStateEvent;

        public ProWatchEvent(PwEvent eventDataObject)
        {
            eventDescription = eventDataObject.EventDesc;
            eventTypeDescription = eventDataObject.EventTypeDesc;
            eventCode = eventDataObject.EventCode;
            // A missing logical device leaves both device fields null, and their description lines
            // are then skipped.
            deviceDescription = eventDataObject.LogicalDevice?.Description;
            deviceLocation = eventDataObject.LogicalDevice?.Location;
            hardwareType = (int)eventDataObject.HardwareType;
            hardwareId = eventDataObject.HardwareID;
            var lastName = eventDataObject.Badge?.LastName;
            var middleName = eventDataObject.Badge?.MiddleName;
            var firstName = eventDataObject.Badge?.FirstName;
            // Null or empty parts are dropped, so last "A", first "" and middle "B" give "A B";
            // with no badge the result is an empty string.
            cardOwnerFullName = ComposeFullName(lastName, firstName, middleName);
            cardNumber = eventDataObject.Card?.CardNumber;
            eventMessage = eventDataObject.Message;
            // The int? cast keeps a missing card as null, which then falls back to
            // PwCardStatus.None instead of throwing.
            cardStatus = (int?)eventDataObject.Card?.CardStatus ?? (int)PwCardStatus.None;
            isAlarmEvent = eventDataObject.IsAlarm;
            isReturnToNormalStateEvent = eventDataObject.IsReturn;
        }

        /// <summary>
        /// Gives formatted description of this event in system locale.
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var descriptionBuilder = new StringBuilder();
            // The alarm flag picks the heading, and AddEventFlagsDescription also lists the flag
            // as its own line.
            var eventName = isAlarmEvent
                ? Strings.Plugins.Integration.HoneywellProWatch.Events.AlarmEventName
                : Strings.Plugins.Integration.HoneywellProWatch.Events.EventName;
            // The heading is followed by ". " rather than a line break, so the first field line
            // continues on the same line.
            descriptionBuilder.Append(eventName + ". ");
            AddEventDescription(descriptionBuilder);
            AddLogicalDeviceDescription(descriptionBuilder);
            AddHardwareDescription(descriptionBuilder);
            AddCardOwnerDescription(descriptionBuilder);
            AddEventFlagsDescription(descriptionBuilder);
            // The free-text message is appended last, after the flags.
            if (!string.IsNullOrEmpty(eventMessage))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.EventMessage}: {eventMessage}");
            }

            // Drops the last Environment.NewLine.Length characters, which removes the line break
            // left by the final AppendLine when at least one field line was written.
            descriptionBuilder.Remove(descriptionBuilder.Length - Environment.NewLine.Length, Environment.NewLine.Length);
            return new EventTextDescription(descriptionBuilder.ToString());
        }

        private static string ComposeFullName(params string[] parts)
        {
            return string.Join(" ", parts.Where(x => !string.IsNullOrEmpty(x)));
        }

        private void AddEventDescription(StringBuilder descriptionBuilder)
        {
            if (!string.IsNullOrEmpty(eventDescription))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.EventDescription}: {eventDescription}");
            }

            if (!string.IsNullOrEmpty(eventTypeDescription))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.EventTypeDescription}: {eventTypeDescription}");
            }

            // Zero is treated as "no code" and omitted.
            if (eventCode != default)
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.EventCode}: {eventCode}");
            }
        }

        private void AddLogicalDeviceDescription(StringBuilder descriptionBuilder)
        {
            if (!string.IsNullOrEmpty(deviceDescription))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.DeviceDescription}: {deviceDescription}");
            }

            if (!string.IsNullOrEmpty(deviceLocation))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.DeviceLocation}: {deviceLocation}");
            }
        }

        private void AddHardwareDescription(StringBuilder descriptionBuilder)
        {
            // A hardware type of 0 is omitted; other values are shown through their localized enum
            // description, not as numbers.
            if (hardwareType != default)
            {
                var hardwareTypeName = ((PwCategory)hardwareType).GetLocalizedDescription();
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.HardwareType}: {hardwareTypeName}");
            }

            if (!string.IsNullOrEmpty(hardwareId))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.HardwareId}: {hardwareId}");
            }
        }

        private void AddCardOwnerDescription(StringBuilder descriptionBuilder)
        {
            // Card number and status are only shown under an owner name, so a card with no badge
            // name produces no card lines.
            if (string.IsNullOrEmpty(cardOwnerFullName))
            {
                return;
            }

            descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.CardOwner}: {cardOwnerFullName}");

            if (!string.IsNullOrEmpty(cardNumber))
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.CardNumber}: {cardNumber}");
            }

            // A None status, including the fallback for a missing card, adds no line.
            if (cardStatus == (int)PwCardStatus.None)
            {
                return;
            }

            var cardStatusName = ((PwCardStatus)cardStatus).GetLocalizedDescription();
            descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.CardStatus}: {cardStatusName}");
        }

        private void AddEventFlagsDescription(StringBuilder descriptionBuilder)
        {
            if (isAlarmEvent)
            {
                // Only the localized label is written, with no value, because the flag being set
                // is the information.
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.IsAlarmEvent}");
            }

            if (isReturnToNormalStateEvent)
            {
                descriptionBuilder.AppendLine($"{Strings.Plugins.Integration.HoneywellProWatch.Events.IsReturnToNormalStateEvent}");
            }
        }
    }
}
