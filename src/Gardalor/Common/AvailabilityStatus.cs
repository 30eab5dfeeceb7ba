namespace Gardalor.Common
{
	/// <summary>
	/// Whether a server, or this server's own configuration, can be worked with. The parts of the
	/// program name the same states by several names (a reachable server is Active, a usable
	/// configuration Ok or Healthy; a server out of reach is Disconnected or NotAvailable; a broken
	/// configuration Damaged); those names stand for one value each.
	/// </summary>
	public enum AvailabilityStatus
	{
		Available,
		Unavailable,
		/// <summary>The configuration storage could not be reached; the configuration is checked again later.</summary>
		DelayedMessage,
		Corrupted,
		Error,

		Ok = Available,
		Healthy = Available,
		Active = Available,
		NotAvailable = Unavailable,
		Disconnected = Unavailable,
		Damaged = Corrupted
	}
}
