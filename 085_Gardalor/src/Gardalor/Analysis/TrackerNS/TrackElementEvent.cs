namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// The event of one tracked object's element (its box now and next) that the archive stores in the TRACKELEMENT
	/// table; the track search maps rows back to this event type by its GUID.
	/// </summary>
	public class TrackElementEvent
	{
	}

	/// <summary>
	/// A track element event that also carries the element's index data, stored with it for the indexed track search.
	/// </summary>
	public class TrackElementExEvent : TrackElementEvent
	{
		public byte[] IndexData;
	}
}
