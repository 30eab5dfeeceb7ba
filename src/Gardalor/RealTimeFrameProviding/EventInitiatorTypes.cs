namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The kinds of event initiator (see EventInitiator) an event search can select.
    /// </summary>
    public enum EventInitiatorTypes
    {
    }
}
