/*
 * Wraps one access event record from the Orion WSDL service as a serializable event for the host's
 * event system. Its values are copied into read-only fields that the attributes mark as named,
 * saveable event fields. The constructor is the only place data enters. Read-only properties
 * expose part of that data to other code, and GetDescription turns the stored values into
 * multi-line localized text. The untouched source event object is also kept, but it is marked
 * NonSerialized, so it does not travel with the serialized fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Events;
using Localization;
using Strings = Localization.Strings;
using OrionPlugin.Service;
using GUISDK.Helpers;
using OrionWsdlService;

namespace OrionPlugin
{
    /// <summary>
    /// This type is registered with the host by OrionModulePlugin.Initialize through
    /// RegisterExternalEvent.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Integration.Orion.Event.EventName")]
    [EventTreePath(Path = EventTree.Integrations)]
    [EventSaveable(EventSaveMode.Immediately, "orionevent", EventGenerationFrequency.Regular)]
    [Guid("692FBE93-B94D-45A8-A1B2-74E8065B873D")]
    class OrionEvent: RawEvent
    {
        /// <summary>
        /// orionEventArgs must not be null, because its first member access would throw. Every
        /// value is then taken as given, with no trimming or checks, including empty strings.
        /// </summary>
        public OrionEvent(AccessEventRecord orionEventArgs)
        {
            // EventTypeId is stored twice: eventCodeDescription is shown through the OrionEventIDs
            // enum description, while eventCode keeps the raw number for the EventCode property
            // and for the description text.
            this.eventCodeDescription = orionEventArgs.EventTypeId;
            this.eventCode = orionEventArgs.EventTypeId;
            this.additionalInfo = orionEventArgs.Description;
            this.accessPointName = orionEventArgs.AccessPointName;
            this.cardNo = orionEventArgs.CardNo;
            this.explanation = orionEventArgs.Explanation;
            this.isAlarm = orionEventArgs.IsAlarmEvent;
            this.personLastName = orionEventArgs.LastName;
            this.personFirstName = orionEventArgs.FirstName;
            this.personMiddleName = orionEventArgs.MiddleName;
            this.sectionName = orionEventArgs.SectionName;
            this.tabNum = orionEventArgs.TabNum;
            this.personId = orionEventArgs.PersonId;
            this.deviceItemId = orionEventArgs.DeviceItemId;
            this.isBlocked = orionEventArgs.IsBlocked;
            this.isNoRights = orionEventArgs.IsNoRights;
            this.isBrokenAntipassback = orionEventArgs.IsBrokenAntipassback;
            this.isBrokenTimeWindow = orionEventArgs.IsBrokenTimeWindow;
            this.isExpired = orionEventArgs.IsExpired;
            this.isAdditionalCodeInputError = orionEventArgs.IsAdditionalCodeInputError;
            this.isDuressCode = orionEventArgs.IsDuressCode;
            this.isConfirmationCodeError = orionEventArgs.IsConfirmationCodeError;
            this.isConfirmationWaiting = orionEventArgs.IsConfirmationWaiting;
            this.birthDate = orionEventArgs.BirthDate;
            // PassMode stays a raw int here and is turned into OrionEventPassMode only when
            // GetDescription formats it.
            this.passMode = orionEventArgs.PassMode;
            // The source event object is reachable only through OrionOriginalEvent.
            this._orionOriginalEvent = orionEventArgs.OrionEvent;
        }

        /// <summary>
        /// Returns the event object given at construction. On an instance restored by a formatter
        /// that honours NonSerialized, the backing field holds its default, null.
        /// </summary>
        public TEvent OrionOriginalEvent
        {
            get { return this._orionOriginalEvent; }
        }

        public string PersonLastName
        {
            get { return this.personLastName; }
        }

        public string PersonFirstName
        {
            get { return this.personFirstName; }
        }

        public string PersonMiddleName
        {
            get { return this.personMiddleName; }
        }

        public int PersonId
        {
            get { return this.personId; }
        }

        public int EventCode
        {
            get { return this.eventCode;}
        }

        public bool IsNoRights
        {
            get { return this.isNoRights; }
        }

        public int PassMode
        {
            get { return this.passMode; }
        }

        public bool IsConfirmationWaiting
        {
            get { return this.isConfirmationWaiting; }
        }

        public int DeviceItemId
        {
            get { return this.deviceItemId; }
        }

        /// <summary>
        /// The first argument of EventFieldSaveableOrScenariesUsable runs from 0 to 23 over the
        /// attributed fields, each number used once, in declaration order.
        /// </summary>
        [EventEnumDescriptionForIntField(typeof(OrionEventIDs))]
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventType")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        readonly int eventCodeDescription;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventDescription")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        readonly string additionalInfo;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.AttributeEventCode")]
        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        readonly int eventCode;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventIsAlarm")]
        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        readonly bool isAlarm;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventAccessPointName")]
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        readonly string accessPointName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.CardNo")]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        readonly string cardNo;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonLastName")]
        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        readonly string personLastName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonFirstName")]
        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        readonly string personFirstName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonMiddleName")]
        [EventFieldSaveableOrScenariesUsable(8, false, true)]
        readonly string personMiddleName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventExplanation")]
        [EventFieldSaveableOrScenariesUsable(9, false, true)]
        readonly string explanation;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.SectionName")]
        [EventFieldSaveableOrScenariesUsable(10, false, true)]
        readonly string sectionName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.TabNum")]
        [EventFieldSaveableOrScenariesUsable(11, false, true)]
        readonly string tabNum;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonId")]
        [EventFieldSaveableOrScenariesUsable(12, false, true)]
        readonly int personId;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBlockedField")]
        [EventFieldSaveableOrScenariesUsable(13, false, true)]
        readonly bool isBlocked;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsNoRights")]
        [EventFieldSaveableOrScenariesUsable(14, false, true)]
        readonly bool isNoRights;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBrokenAntipassback")]
        [EventFieldSaveableOrScenariesUsable(15, false, true)]
        readonly bool isBrokenAntipassback;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBrokenTimeWindow")]
        [EventFieldSaveableOrScenariesUsable(16, false, true)]
        readonly bool isBrokenTimeWindow;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsExpired")]
        [EventFieldSaveableOrScenariesUsable(17, false, true)]
        readonly bool isExpired;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsAdditionalCodeInputError")]
        [EventFieldSaveableOrScenariesUsable(18, false, true)]
        readonly bool isAdditionalCodeInputError;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsDuressCode")]
        [EventFieldSaveableOrScenariesUsable(19, false, true)]
        readonly bool isDuressCode;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsConfirmationCodeError")]
        [EventFieldSaveableOrScenariesUsable(20, false, true)]
        readonly bool isConfirmationCodeError;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsConfirmationWaiting")]
        [EventFieldSaveableOrScenariesUsable(21, false, true)]
        readonly bool isConfirmationWaiting;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.BirthDate")]
        [EventFieldSaveableOrScenariesUsable(22, false, true)]
        readonly DateTime birthDate;

        /// <summary>
        /// Like eventCodeDescription, this int is mapped to a readable name through an enum, here
        /// OrionEventPassMode.
        /// </summary>
        [EventEnumDescriptionForIntField(typeof(OrionEventPassMode))]
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PassMode")]
        [EventFieldSaveableOrScenariesUsable(23, false, true)]
        readonly int passMode;

        /// <summary>
        /// Unlike the fields above, this field has no event-field attributes, so it is not declared
        /// as a named event field. It is read only through DeviceItemId.
        /// </summary>
        readonly int deviceItemId;

        [NonSerialized]
        readonly TEvent _orionOriginalEvent;

        /// <summary>
        /// Builds the text line by line. The explanation, event code, alarm flag and person id
        /// lines are written every time; the other lines appear only when their value is present.
        /// The converter argument is not used.
        /// </summary>
        public override Gardalor.Events.EventTextDescription
        GetDescription(IToStringConverter converter)
        {
            StringBuilder builder = new StringBuilder();
            
            // This line is written even when explanation is null or empty, giving the label
            // followed by ": " and nothing after it.
            builder.AppendLine(Strings.Plugins.Integration.Orion.Event.EventExplanation + ": " + this.explanation);

            if (!String.IsNullOrEmpty(this.additionalInfo))
            {
                // Uses its own label, separate from the explanation line's.
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.EventDescription + ": " + this.additionalInfo);
            }

            // The raw event code goes into the text, not its enum description, for example
            // "<AttributeEventCode>: 12".
            builder.AppendLine(string.Format("{0}: {1}", Strings.Plugins.Integration.Orion.Event.AttributeEventCode, this.eventCode));

            if (!String.IsNullOrEmpty(this.sectionName))
            {
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.SectionName + ": " + this.sectionName);
            }


            if (!String.IsNullOrEmpty(this.cardNo))
            {
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.CardNo + ": " + this.cardNo);
            }

            // ToLocalizedText turns the bool into display text, and the same helper formats every
            // flag line below.
            builder.AppendLine(Strings.Plugins.Integration.Orion.Event.EventIsAlarm + ": " + OrionClientFactory.ToLocalizedText(isAlarm));

            // Append rather than AppendLine: when tabNum is empty this is the last line, so the
            // text ends without a trailing newline, as in "...\n<PersonId>: 42".
            builder.Append(string.Format("{0}: {1}", Strings.Plugins.Integration.Orion.Event.PersonId, this.personId));

            // A non-empty tab number is the only condition for the person block. Otherwise the
            // names, birth date, pass mode and all flags are left out, even when they hold values.
            if(!string.IsNullOrEmpty(this.tabNum))
            {
                // The stored int is cast to OrionEventPassMode and its localized description is
                // used, so the text shows a name rather than a number.
                string passModeString = ((OrionEventPassMode) this.passMode).GetLocalizedDescription();

                // Ends the person id line left open above before the person block starts.
                builder.AppendLine();
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.TabNum + ": " + tabNum);
                // The three name parts are joined with single spaces in last, first, middle order.
                // An empty part leaves a double space.
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.CardOwner + ": " + this.personLastName + " " + this.personFirstName + " " + this.personMiddleName);
                // string.Format renders the DateTime with the current culture's default
                // date-and-time pattern, so the time part appears as well.
                builder.AppendLine(string.Format("{0}: {1}", Strings.Plugins.Integration.Orion.Event.BirthDate, this.birthDate));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.PassMode + ": " + passModeString);
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsBlockedField + " : " + OrionClientFactory.ToLocalizedText(this.isBlocked));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsExpired + " : " + OrionClientFactory.ToLocalizedText(this.isExpired));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsBrokenAntipassback + " : " + OrionClientFactory.ToLocalizedText(this.isBrokenAntipassback));

                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsConfirmationWaiting + " : " + OrionClientFactory.ToLocalizedText(this.isConfirmationWaiting));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsDuressCode + " : " + OrionClientFactory.ToLocalizedText(this.isDuressCode));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsNoRights + " : " + OrionClientFactory.ToLocalizedText(this.isNoRights));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsBrokenTimeWindow + " : " + OrionClientFactory.ToLocalizedText(this.isBrokenTimeWindow));
                builder.AppendLine(Strings.Plugins.Integration.Orion.Event.IsConfirmationCodeError + " : " + OrionClientFactory.ToLocalizedText(this.isConfirmationCodeError));
                // Append again keeps the text free of a trailing newline when the person block is
                // present.
                builder.Append(Strings.Plugins.Integration.Orion.Event.IsAdditionalCodeInputError + " : " + OrionClientFactory.ToLocalizedText(this.isAdditionalCodeInputError)); 

            } 

            // Only the built string is passed to the host's description type.
            return new Gardalor.Events.EventTextDescription(builder.ToString());
        }
    }
}
