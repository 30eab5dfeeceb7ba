/*
 * Event arguments for one two-factor step. They carry the event id, time and number, plus the
 * three device names used to build a matching key.
 */
using System;
using OrionModulePlugin.Events;

namespace OrionPlugin
{
    class TwoFactorAuthenticationIdentifier : OrionIntegrationEventArgs
    {
        readonly string _controlDeviceName;
        readonly string _externalDeviceName;
        readonly string _eventDeviceName;
        readonly Guid _eventId;
        /// <summary>
        /// Not readonly, because the EventTime setter lets the queue refresh the time of a waiting
        /// event.
        /// </summary>
        DateTime _eventTime;
        readonly int _eventNumber;

        public TwoFactorAuthenticationIdentifier(Guid eventId, DateTime eventTime, string controlDeviceName, string eventDeviceName, string externalDeviceName, int eventNumber)
        {
            _controlDeviceName = controlDeviceName;
            _externalDeviceName = externalDeviceName;
            _eventDeviceName = eventDeviceName;
            _eventId = eventId;
            _eventTime = eventTime;
            _eventNumber = eventNumber;
        }

        public Guid EventId
        {
            get { return _eventId; }
        }

        public override DateTime EventTime
        {
            get { return _eventTime; }
            set { _eventTime = value; }
        }

        public int EventNumber
        {
            get { return _eventNumber; }
        }

        public string Number
        {
            // EventNumber as a plain string; for example, 42 becomes "42".
            get { return string.Format("{0}", EventNumber); }
        }

        public string Key
        {
            // The key joins the external, control and event device names with single spaces. Names
            // "A", "B" and "C" give "A B C".
            get { return string.Format("{0} {1} {2}", _externalDeviceName, _controlDeviceName, _eventDeviceName); }
        }
    }
}
