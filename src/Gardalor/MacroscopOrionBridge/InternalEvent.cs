using Gardalor.OrionCOMPacket;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// What the sync thread's queue holds, in arrival order: a datagram the alarm system sent (EventFromOrion) or one to
    /// send it (EventToOrion).
    /// </summary>
    public abstract class InternalEvent
    {
        protected InternalEvent(OrionDatagram datagram)
        {
            Datagram = datagram;
        }

        public OrionDatagram Datagram { get; private set; }
    }

    /// <summary>A datagram the alarm system sent the bridge.</summary>
    public class EventFromOrion : InternalEvent
    {
        public EventFromOrion(OrionDatagram datagram) : base(datagram)
        {
        }
    }

    /// <summary>A datagram for the alarm system: sent once it has asked for the bridge's address.</summary>
    public class EventToOrion : InternalEvent
    {
        public EventToOrion(OrionDatagram datagram) : base(datagram)
        {
        }
    }
}
