/*
 * Event raised from a log message of the external system and saved by the host. The constructor
 * copies the message's fields into the event's fields, stores the type and subtype enums as ints,
 * and builds the employee's full name from the first, second and last names. GetDescription turns
 * those fields into one line of text, appending only the parts that are not blank. Each field's
 * attributes give its saved index, its localized name and, for the two int fields, the enum used
 * to show the value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Strings = Localization.Strings;

namespace MiteNo
{
    [Serializable]
    [Guid("9D2FCE03-04AD-4BC4-B267-7B88ADBD175A")]
    [EventLocalizedName("Plugins.Integration.RusGuard.Event.EventName")]
    [EventSaveable(EventSaveMode.Always, "rusguardevents", EventGenerationFrequency.EventBased)]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [GardalorSerializable]
    internal class RusGuardEvent : RawEvent
    {
        /// <summary>
        /// The first argument numbers the saved fields from 0 to 12. Each field has its own number.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventEnumDescriptionForIntField(typeof(CalraTec.LogMsgType))]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EventType")]
        private readonly int EventType;

        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.DriverName")]
        private readonly string DriverName;

        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeGroupFullName")]
        private string EmployeeGroupFullName;

        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeGroupName")]
        private readonly string EmployeeGroupName;

        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.Message")]
        private readonly string Message;

        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventEnumDescriptionForIntField(typeof(BeltaNoEventSubType))]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EventSubType")]
        private readonly int EventSubType;

        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeFirstName")]
        private readonly string EmployeeFirstName;

        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeSecondName")]
        private readonly string EmployeeSecondName;

        [EventFieldSaveableOrScenariesUsable(8, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeLastName")]
        private readonly string EmployeeLastName;

        [EventFieldSaveableOrScenariesUsable(9, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.EmployeeFulltName")]
        private readonly string EmployeeFullName;

        [EventFieldSaveableOrScenariesUsable(10, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.Details")]
        private readonly string Details;

        [EventFieldSaveableOrScenariesUsable(11, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.OperatorFullName")]
        private readonly string OperatorFullName;

        [EventFieldSaveableOrScenariesUsable(12, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.RusGuard.Event.OperatorLogin")]
        private readonly string OperatorLogin;

        public RusGuardEvent(CalraTec.LogMessage message)
        {
            DriverName = message.DriverName;
            EmployeeGroupFullName = message.EmployeeGroupFullName;
            EmployeeGroupName = message.EmployeeGroupName;
            EventType = (int)message.LogMessageType;
            EventSubType = (int)message.LogMessageSubType;
            EmployeeFirstName = message.EmployeeFirstName;
            EmployeeSecondName = message.EmployeeSecondName;
            EmployeeLastName = message.EmployeeLastName;
            // The names are passed in the order first, second, last. The unjoined parts are also
            // kept in their own fields.
            EmployeeFullName = EmployeeInfoHelper.GetEmployeeFullName(new[] { message.EmployeeFirstName, message.EmployeeSecondName, message.EmployeeLastName });
            Message = message.Message;
            Details = message.Details;
            OperatorFullName = message.OperatorFullName;
            OperatorLogin = message.OperatorLogin;
        }

        /// <summary>
        /// The text always starts with a space and the type name. Each further part is added only
        /// if its value is not null, empty or whitespace. For example, type T with driver D1,
        /// message Opened and no other values gives " T D1, Opened". The driver and details parts
        /// begin with a space, and the message, employee, group and operator parts begin with a
        /// comma.
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // A stored value with no matching enum member is formatted as its number.
            var type = (CalraTec.LogMsgType)EventType;
            var descriptionStringBuilder = new StringBuilder();

            descriptionStringBuilder.Append(string.Format(" {0}", type));

            if (!string.IsNullOrWhiteSpace(DriverName))
            {
                descriptionStringBuilder.Append(string.Format(" {0}", DriverName));
            }

            if (!string.IsNullOrWhiteSpace(Message))
            {
                descriptionStringBuilder.Append(string.Format(", {0}", Message));
            }

            if (!string.IsNullOrWhiteSpace(Details))
            {
                descriptionStringBuilder.Append(string.Format(" {0}", Details));
            }

            if (!string.IsNullOrWhiteSpace(EmployeeFullName))
            {
                descriptionStringBuilder.Append(string.Format(", {0} - {1}", Strings.Plugins.Integration.RusGuard.EventLog.Employee, EmployeeFullName));
            }

            if (!string.IsNullOrWhiteSpace(EmployeeGroupName))
            {
                descriptionStringBuilder.Append(string.Format(", {0} - {1}", Strings.Plugins.Integration.RusGuard.Event.EmployeeGroupName, EmployeeGroupName));
            }

            // If either operator value is non-blank, the label is written followed by the login.
            // The full name is added in parentheses only when it is non-blank.
            if (!string.IsNullOrWhiteSpace(OperatorFullName)
                || !string.IsNullOrWhiteSpace(OperatorLogin))
            {
                descriptionStringBuilder.Append(string.Format(", {0} - {1}", Strings.Plugins.Integration.RusGuard.EventLog.Operator, OperatorLogin));

                if (!string.IsNullOrWhiteSpace(OperatorFullName))
                {
                    descriptionStringBuilder.Append(string.Format(" ({0})", OperatorFullName));
                }
            }

            return new EventTextDescription(descriptionStringBuilder.ToString());
        }
    }
}
