/*
 * Captures one event received from the Orion service as a saveable server event, copying values
 * from the event arguments into read-only fields at construction. Each attributed field carries a
 * localized caption and a numeric index from 0 to 23, and a few are also exposed through read-only
 * properties for other code to inspect. GetDescription turns the stored fields into multi-line
 * text. It always lists the explanation, event code, alarm flag and person id, and adds the
 * optional lines only when their text is non-empty. A person block is added only when a personnel
 * number is present.
 */
namespace OrionPlugin
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    using Gardalor.Events;
    using Gardalor.RealTimeFrameProviding;

    using GUISDK.Helpers;

    using Strings = Localization.Strings.Plugins.Integration.Orion;
    using OrionPlugin.Service;
    using OrionWsdlService;

    [Serializable]
    [Guid("692FBE93-B94D-45A8-A1B2-74E8065B873D")]
    [EventSaveable(EventSaveMode.StoreAndConsider, "orionevent")]
    [EventLocalizedName("Plugins.Integration.Orion.Event.EventName")]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [GardalorSerializable]
    internal class OrionEvent : RawEvent
    {
        /// <summary>
        /// Holds the same number as eventCode, but its attribute ties it to OrionEventIDs so it can
        /// be shown as that enum's description, while eventCode at index 2 keeps the raw number.
        /// </summary>
        [EventEnumDescriptionForIntField(typeof(OrionEventIDs))]
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventType")]
        [EventFieldSaveableOrScenariesUsable(0)]
        private readonly int eventCodeDescription;

        /// <summary>
        /// Index 1 has its own localized label, separate from explanation's, so each appears under
        /// its own caption in the description text.
        /// </summary>
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventDescription")]
        [EventFieldSaveableOrScenariesUsable(1)]
        private readonly string additionalInfo;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.AttributeEventCode")]
        [EventFieldSaveableOrScenariesUsable(2)]
        private readonly int eventCode;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventIsAlarm")]
        [EventFieldSaveableOrScenariesUsable(3)]
        private readonly bool isAlarm;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventAccessPointName")]
        [EventFieldSaveableOrScenariesUsable(4)]
        private readonly string accessPointName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.CardNo")]
        [EventFieldSaveableOrScenariesUsable(5)]
        private readonly string cardNo;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonLastName")]
        [EventFieldSaveableOrScenariesUsable(6)]
        private readonly string personLastName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonFirstName")]
        [EventFieldSaveableOrScenariesUsable(7)]
        private readonly string personFirstName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonMiddleName")]
        [EventFieldSaveableOrScenariesUsable(8)]
        private readonly string personMiddleName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.EventExplanation")]
        [EventFieldSaveableOrScenariesUsable(9)]
        private readonly string explanation;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.SectionName")]
        [EventFieldSaveableOrScenariesUsable(10)]
        private readonly string sectionName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.TabNum")]
        [EventFieldSaveableOrScenariesUsable(11)]
        private readonly string tabNum;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonId")]
        [EventFieldSaveableOrScenariesUsable(12)]
        private readonly int personId;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBlockedField")]
        [EventFieldSaveableOrScenariesUsable(13)]
        private readonly bool isBlocked;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsNoRights")]
        [EventFieldSaveableOrScenariesUsable(14)]
        private readonly bool isNoRights;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBrokenAntipassback")]
        [EventFieldSaveableOrScenariesUsable(15)]
        private readonly bool isBrokenAntipassback;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsBrokenTimeWindow")]
        [EventFieldSaveableOrScenariesUsable(16)]
        private readonly bool isBrokenTimeWindow;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsExpired")]
        [EventFieldSaveableOrScenariesUsable(17)]
        private readonly bool isExpired;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsAdditionalCodeInputError")]
        [EventFieldSaveableOrScenariesUsable(18)]
        private readonly bool isAdditionalCodeInputError;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsDuressCode")]
        [EventFieldSaveableOrScenariesUsable(19)]
        private readonly bool isDuressCode;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsConfirmationCodeError")]
        [EventFieldSaveableOrScenariesUsable(20)]
        private readonly bool isConfirmationCodeError;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.IsConfirmationWaiting")]
        [EventFieldSaveableOrScenariesUsable(21)]
        private readonly bool isConfirmationWaiting;
        
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.BirthDate")]
        [EventFieldSaveableOrScenariesUsable(22)]
        private readonly DateTime birthDate;
        
        /// <summary>
        /// Kept as the raw integer; GetDescription casts it back to OrionEventPassMode only when
        /// building the person block.
        /// </summary>
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PassMode")]
        [EventFieldSaveableOrScenariesUsable(23)]
        [EventEnumDescriptionForIntField(typeof (OrionEventPassMode))]
        private readonly int passMode;

        /// <summary>
        /// Unlike the other data fields it has no caption or index attribute; it is only reachable
        /// through DeviceItemId.
        /// </summary>
        private readonly int deviceItemId;

        /// <summary>
        /// Excluded from standard runtime serialization, so an instance restored that way holds
        /// null here, and OrionOriginalEvent then returns null.
        /// </summary>
        [NonSerialized]
        private readonly TEvent _orionOriginalEvent;

        /// <summary>
        /// Takes each value from the arguments without checks; null strings stay null, and
        /// GetDescription skips them in the optional lines but prints them as nothing in the
        /// explanation and name lines.
        /// </summary>
        public OrionEvent(OnOrionEventArgs orionEventArgs)
        {
            // The same code fills both the enum-described field and the raw numeric field.
            eventCodeDescription = orionEventArgs.EventCode;
            eventCode = orionEventArgs.EventCode;
            additionalInfo = orionEventArgs.AdvAttrEvents;
            accessPointName = orionEventArgs.PointName;
            cardNo = orionEventArgs.CardNo;
            explanation = orionEventArgs.EventInfo;
            isAlarm = orionEventArgs.SimpleAlarm;
            personLastName = orionEventArgs.PersonLastName;
            personFirstName = orionEventArgs.PersonFirstName;
            personMiddleName = orionEventArgs.PersonMiddleName;
            sectionName = orionEventArgs.SectionName;
            tabNum = orionEventArgs.TabNum;
            personId = orionEventArgs.PersonId;

            deviceItemId = orionEventArgs.ItemId;
            isBlocked = orionEventArgs.IsBlocked;
            isNoRights = orionEventArgs.IsNoRights;
            isBrokenAntipassback = orionEventArgs.IsBrokenAntipassback;
            isBrokenTimeWindow = orionEventArgs.IsBrokenTimeWindow;
            isExpired = orionEventArgs.IsExpired;
            isAdditionalCodeInputError = orionEventArgs.IsAdditionalCodeInputError;
            isDuressCode = orionEventArgs.IsDuressCode;
            isConfirmationCodeError = orionEventArgs.IsConfirmationCodeError;
            isConfirmationWaiting = orionEventArgs.IsConfirmationWaiting;
            
            birthDate = orionEventArgs.BirthDate;
            passMode = orionEventArgs.PassMode;
            _orionOriginalEvent = orionEventArgs.OrionEvent;
        }

        public TEvent OrionOriginalEvent => _orionOriginalEvent;
        public string PersonLastName => personLastName;
        public string PersonFirstName => personFirstName;
        public string PersonMiddleName => personMiddleName;
        public int PersonId => personId;

        /// <summary>
        /// Returns the raw code, the same number as in the enum-described field at index 0.
        /// </summary>
        public int EventCode => eventCode;

        /// <summary>
        /// IsNoRights, PassMode and IsConfirmationWaiting expose the raw stored values; PassMode
        /// stays an int, so callers compare it against OrionEventPassMode themselves.
        /// </summary>
        public bool IsNoRights
        {
            get { return isNoRights; }
        }

        public int PassMode
        {
            get { return passMode; }
        }

        public bool IsConfirmationWaiting
        {
            get { return isConfirmationWaiting; }
        }

        public int DeviceItemId => deviceItemId;

        /// <summary>
        /// Lines are separated with AppendLine so the text has no trailing line break: the person
        /// id line is written with Append, and when the person block follows, that block first
        /// calls AppendLine to finish the line.
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var description = new StringBuilder();
            description.AppendLine(string.Format("{0}: {1}", Strings.Event.EventExplanation, explanation));

            // Optional lines such as this one, the section and the card number are skipped for
            // both null and empty text, so missing data leaves no empty caption.
            if (!string.IsNullOrEmpty(additionalInfo))
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.EventDescription, additionalInfo));

            description.AppendLine(string.Format("{0}: {1}", Strings.Event.AttributeEventCode, eventCode));

            if (!string.IsNullOrEmpty(sectionName))
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.SectionName, sectionName));

            if (!string.IsNullOrEmpty(cardNo))
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.CardNo, cardNo));

            description.AppendLine(string.Format("{0}: {1}", Strings.Event.EventIsAlarm, isAlarm.ToStr()));
            description.Append(string.Format("{0}: {1}", Strings.Event.PersonId, personId));

            // The person block depends only on tabNum being non-empty; an event without a
            // personnel number shows none of the name, birth date, pass mode or flag lines.
            if (!string.IsNullOrEmpty(tabNum))
            {
                // A value outside OrionEventPassMode still casts without error; what the lookup
                // returns then is decided by GetLocalizedDescription.
                var passModeStr = ((OrionEventPassMode) passMode).GetLocalizedDescription();

                description.AppendLine();
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.TabNum, tabNum));
                // Name parts are joined with single spaces, so a missing middle name leaves a
                // trailing space.
                description.AppendLine(string.Format("{0}: {1} {2} {3}", Strings.Event.CardOwner, personLastName, personFirstName, personMiddleName));
                // The date uses the default DateTime formatting of the current culture, which
                // includes the time part.
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.BirthDate, birthDate));
                description.AppendLine(string.Format("{0}: {1}", Strings.Event.PassMode, passModeStr));

                // These flag lines use " : " with a space before the colon, unlike the earlier
                // lines.
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsBlockedField, isBlocked.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsExpired, isExpired.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsBrokenAntipassback, isBrokenAntipassback.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsConfirmationWaiting, isConfirmationWaiting.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsDuressCode, isDuressCode.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsNoRights, isNoRights.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsBrokenTimeWindow, isBrokenTimeWindow.ToStr()));
                description.AppendLine(string.Format("{0} : {1}", Strings.Event.IsConfirmationCodeError, isConfirmationCodeError.ToStr()));
                // Append rather than AppendLine keeps the whole text free of a trailing line
                // break.
                description.Append(string.Format("{0} : {1}", Strings.Event.IsAdditionalCodeInputError, isAdditionalCodeInputError.ToStr()));
            }

            return new EventTextDescription(description.ToString());
        }
    }
}
