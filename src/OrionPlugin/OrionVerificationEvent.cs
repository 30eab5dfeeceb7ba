/*
 * Holds a verification event built from an Orion TEvent. The constructor copies the person's
 * names, the person, pass mode and item fields, records the source device and sets the base
 * class's EventTimeUtc, and read-only properties expose these values along with an identifier and
 * a description.
 */
using System;
using System.Diagnostics;

using OrionPlugin.Settings;

namespace OrionPlugin
{
    internal class OrionVerificationEvent : OrionEventBase
    {
        private readonly string _lastName;
        private readonly string _firstName;
        private readonly string _middleName;

        /// <summary>
        /// These attributes hide the backing fields from debugger variable windows, where the
        /// public properties below show the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid _deviceUniqueId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _occurrenceTimeUtc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _personId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _passMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _itemId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _itemType;

        public OrionVerificationEvent(Guid source, DateTime occurrenceTimeUtc, OrionWsdlService.TEvent orionOriginalEvent)
        {
            _lastName = orionOriginalEvent.LastName;
            _firstName = orionOriginalEvent.FirstName;
            _middleName = orionOriginalEvent.MiddleName;

            _deviceUniqueId = source;
            EventTimeUtc = occurrenceTimeUtc;

            _personId = orionOriginalEvent.PersonId;
            _passMode = orionOriginalEvent.PassMode;
            _itemId = orionOriginalEvent.ItemId;
            _itemType = orionOriginalEvent.ItemType;
        }

        public Guid DeviceUniqueId => _deviceUniqueId;

        public DateTime OccurrenceTimeUtc
        {
            get => _occurrenceTimeUtc;
            set => _occurrenceTimeUtc = value;
        }

        public int PersonId => _personId;

        public int ItemId => _itemId;

        public string ItemType => _itemType;

        public int PassMode => _passMode;

        /// <summary>
        /// The identifier is the person id alone, so id 42 gives "42" whatever the names or device.
        /// </summary>
        public string Uid => $"{PersonId}";

        /// <summary>
        /// A null middle name becomes empty in the interpolation, which leaves a trailing space, as
        /// in "A B ".
        /// </summary>
        public string Description => $"{_lastName} {_firstName} {_middleName}";
    }
}
