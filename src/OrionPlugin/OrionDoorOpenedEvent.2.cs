/*
 * Wraps a door-opened report as a raw event, supplying the identifier and the description that its
 * base class asks for through the two overrides below.
 */
using Gardalor.RealTimeFrameProviding;

using OrionPlugin.Service;

namespace OrionPlugin
{
    internal class OrionDoorOpenedEvent : RawEvent
    {
        private readonly string _lastName;
        private readonly string _firstName;
        private readonly OrionEventPassMode _orionEventPassMode;

        public OrionDoorOpenedEvent(string lastName, string firstName, OrionEventPassMode orionEventPassMode)
        {
            _lastName = lastName;
            _firstName = firstName;
            _orionEventPassMode = orionEventPassMode;
        }

        protected override string CreateUid()
        {
            // The identifier joins only the two names, so "A" and "B" give "A B"; the pass mode
            // appears only in the description, by its enum member name.
            return $"{_lastName} {_firstName}";
        }

        protected override string GenerateDescription()
        {
            return $"{_lastName} {_firstName} {_orionEventPassMode}";
        }
    }
}
