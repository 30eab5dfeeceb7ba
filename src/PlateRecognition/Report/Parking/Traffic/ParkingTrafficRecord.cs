using System;
using System.Collections.Generic;
using AutoVPRSPlugin.Database;
using PlateRecognition.Settings;

namespace PlateRecognition.Report.Parking.Traffic
{
    /// <summary>One stay of a car in a parking zone: its entry and exit (UTC, each real or assumed), time spent, and the car's groups.</summary>
    public class ParkingTrafficRecord
    {
        public Guid ChannelId { get; set; }
        public string PlateText { get; set; }
        public DateTime EntryTimeUtc { get; set; }
        public DateTime ExitTimeUtc { get; set; }
        public bool EntryTimeIsReal { get; set; }
        public bool ExitTimeIsReal { get; set; }
        public ParkingZoneSettings ZoneSettings { get; set; }
        public TimeSpan TotalTimeSpentInZone { get; set; }
        public bool IsTotalTimeSpentInZoneReal { get; set; }
        public bool ParkingTimeExceeded { get; set; }
        public TimeSpan TimeExceededValue { get; set; }
        public List<DBGroup> Groups { get; set; } = new List<DBGroup>();
    }
}
