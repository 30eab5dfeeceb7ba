/*
 * Carries a requested new car count and its comment for one parking zone, identified by zone id.
 */
using System;

namespace PlateRecognition.Client.Visualizing.Parking
{
	internal class ParkingZoneCountChangingEventArgs
	{
		public ParkingZoneCountChangingEventArgs(Guid zoneId, long count, string comment)
		{
			ZoneId = zoneId;
			Count = count;
			Comment = comment;
		}

		public Guid ZoneId { get; }

		public long Count { get; }

		public string Comment { get; }
	}
}
