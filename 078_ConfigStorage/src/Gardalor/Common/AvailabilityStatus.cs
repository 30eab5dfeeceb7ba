namespace Gardalor.Common
{
    /// <summary>
    /// How reachable a server or its configuration store is. The copies of the code name the same states in
    /// several ways: Ok, Healthy and Active stand for Available, Disconnected for Unavailable, Damaged for
    /// DelayedMessage (the store did not answer this time).
    /// </summary>
    public enum AvailabilityStatus
    {
        Available = 0,
        Unavailable,
        DelayedMessage,
        NotAvailable,
        Corrupted,
        Error,
        Ok = Available,
        Healthy = Available,
        Active = Available,
        Disconnected = Unavailable,
        Damaged = DelayedMessage
    }
}
