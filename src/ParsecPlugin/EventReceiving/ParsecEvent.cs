/*
 * Wraps a Parsec event message as a host raw event. The constructor copies four values (type,
 * code, subject and source) out of the message into read-only fields, and GetDescription turns
 * them into a multi-line localized text. The attributes on the class and on each field register
 * the event and its fields with the host's saving, localization, event-tree and HTTP API handling.
 * The fields carry indices 0 to 3 in their saveable attributes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor;
using Gardalor.Events;
using Localization;
using Strings = Localization.Strings;

namespace ParsecPlugin.EventReceiving
{
    [Serializable]
    [Gardalor.RealTimeFrameProviding.EventSaveable(
        Gardalor.RealTimeFrameProviding.EventSaveMode.SavingAndStateDependsOnPluginSettings,
        "parsecevents",
        Gardalor.RealTimeFrameProviding.EventGenerationFrequency.Low)]
    [Gardalor.RealTimeFrameProviding.EventLocalizedName(
        "Plugins.Integration.Parsec.Events.EventName")]
    [GardalorSerializable]
    [Gardalor.RealTimeFrameProviding.EventTreePath(
        "EventTree.Server",
        "EventTree.ServerEvents")]
    [Gardalor.RealTimeFrameProviding.EventIsUsedInHttpApi]
    [Guid("3DB3AA49-DC1A-4055-ADD1-DE4B8248F9C3")]
    internal class ParsecEvent : Gardalor.RealTimeFrameProviding.RawEvent
    {
        #region Instance Fields

        [Gardalor.RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(0, false, true)]
        [Gardalor.RealTimeFrameProviding.EventFieldIsUsedInHttpApi]
        [Gardalor.RealTimeFrameProviding.EventFieldLocalizedName(
            "Plugins.Integration.Parsec.Events.EventType")]
        private readonly string EventType;

        [Gardalor.RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(1, false, true)]
        [Gardalor.RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Parsec.Events.EventCode")]
        [Gardalor.RealTimeFrameProviding.EventFieldIsUsedInHttpApi]
        private readonly int EventCode;

        [Gardalor.RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(2, false, true)]
        [Gardalor.RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Parsec.Events.Subject")]
        [Gardalor.RealTimeFrameProviding.EventFieldIsUsedInHttpApi]
        private readonly string Subject;

        [Gardalor.RealTimeFrameProviding.EventFieldIsUsedInHttpApi]
        [Gardalor.RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(3, false, true)]
        [Gardalor.RealTimeFrameProviding.EventFieldLocalizedName(
            "Plugins.Integration.Parsec.Events.EventSource")]
        private readonly string EventSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Only the four values are kept, so the event holds no reference to the message object
        /// after construction.
        /// </summary>
        public ParsecEvent(Parsec.EventMessage eventMessage)
        {
            EventCode = eventMessage.EventCode;
            EventSource = eventMessage.EventSource;
            Subject = eventMessage.Subject;
            EventType = eventMessage.EventType;
        }

        #endregion

        #region Overrides of RawEvent

        /// <summary>
        /// Builds one line per value in a fixed order: type always, then source and subject only
        /// when non-empty, then code. Example: with type "Access", empty source, subject "Door 1"
        /// and code 5, the text is the type label with "Access.", then the subject label with "Door
        /// 1.", then the code label with "5".
        /// </summary>
        public override EventTextDescription GetDescription(
            Gardalor.RealTimeFrameProviding.IToStringConverter converter)
        {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format("{0}: {1}.", Strings.Plugins.Integration.Parsec.Events.EventType, EventType));

            // Empty and null strings are treated alike, so a message without a source produces no
            // source line at all rather than an empty one.
            if (!string.IsNullOrEmpty(EventSource))
            {
                sb.AppendLine(string.Format("{0}: {1}.", Strings.Plugins.Integration.Parsec.Events.EventSource, EventSource));
            }

            if (!string.IsNullOrEmpty(Subject))
            {
                sb.AppendLine(string.Format("{0}: {1}.", Strings.Plugins.Integration.Parsec.Events.Subject, Subject));
            }

            // Unlike the other lines, the code line has no trailing period; AppendLine still ends
            // the text with a line terminator.
            sb.AppendLine(string.Format("{0}: {1}", Strings.Plugins.Integration.Parsec.Events.EventCode, EventCode));

            return new EventTextDescription(sb.ToString());
        }

        #endregion
    }
}
