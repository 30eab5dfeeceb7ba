using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// An interval of a channel's archive; intervals sort by their start, then by their end.
	/// </summary>
	public class ArchiveDateTimeInterval : IComparable<ArchiveDateTimeInterval>
	{
		public readonly DateTime StartArchiveDateTime;
		public readonly DateTime EndArchiveDateTime;
		public readonly Guid ChannelId;

		public ArchiveDateTimeInterval(DateTime startArchiveDateTime, DateTime endArchiveDateTime, Guid channelId)
		{
			StartArchiveDateTime = startArchiveDateTime;
			EndArchiveDateTime = endArchiveDateTime;
			ChannelId = channelId;
		}

		public int CompareTo(ArchiveDateTimeInterval other)
		{
			var result = StartArchiveDateTime.CompareTo(other.StartArchiveDateTime);
			return result != 0 ? result : EndArchiveDateTime.CompareTo(other.EndArchiveDateTime);
		}
	}
}
