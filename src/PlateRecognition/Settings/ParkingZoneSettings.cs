using System;
using System.Collections.Generic;

namespace PlateRecognition.Settings
{
    /// <summary>
    /// One parking zone of the plate recognition settings: its id and name, how many cars it holds, and the channels that
    /// watch its entries and exits.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ParkingZoneSettings
    {
        public Guid ZoneId { get; set; }

        public string ZoneName { get; set; }

        /// <summary>The number of places in the zone.</summary>
        public long MaxCount { get; set; }

        /// <summary>The zone's channels.</summary>
        public List<Guid> AllChannels { get; set; } = new List<Guid>();

        /// <summary>How long a car may stay in the zone, in minutes (091's traffic report compares the stay with it).</summary>
        public int MaxAllowedTimeMinutes { get; set; }
    }
}
