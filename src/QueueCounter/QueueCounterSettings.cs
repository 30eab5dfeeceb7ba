using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

namespace QueueCounter
{
    /// <summary>
    /// A queue zone of a channel: its rectangle (0..1 of the frame), its count limits and how people standing in it
    /// are found (StandingPeopleAlgorithm: 0 stillness, 1 the background change).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DetectZoneDef
    {
        public string Name { get; set; }

        public Rect Zone { get; set; }

        public int CntMax { get; set; }

        public int CntMed { get; set; }

        public bool StandingPeopleMode { get; set; }

        public int StandingPeopleAlgorithm { get; set; }

        public TimeSpan StandingPeopleTime { get; set; }

        /// <summary>0..1, as the editor sets it (percent / 100).</summary>
        public double StandingPeopleSensitivity { get; set; }

        /// <summary>The whole frame, limits 50 and 100 (the crowd counter's zone defaults), standing people 60 s at 0.5.</summary>
        public static DetectZoneDef DefaultZone()
        {
            return new DetectZoneDef
            {
                Name = Localization.Strings.BrirarelSDK.ZoneDefaultName + " 1",
                Zone = new Rect(0, 0, 1, 1),
                CntMed = 50,
                CntMax = 100,
                StandingPeopleTime = TimeSpan.FromSeconds(60),
                StandingPeopleSensitivity = 0.5
            };
        }
    }

    /// <summary>The queue counter's settings of a channel: its zones, the totals' limits, a person's size, the perspective.</summary>
    [Serializable]
    [GardalorSerializable]
    public class QueueCounterSettings
    {
        public List<DetectZoneDef> DetectionAreas = new List<DetectZoneDef> { DetectZoneDef.DefaultZone() };

        public BasePerspectiveInitialiseSettings PerspectiveSettings;

        public int CntMaxTotal;
        public int CntMedTotal;

        /// <summary>A person's box, 0..1 of the frame.</summary>
        public Rect HumanRect = new Rect(0.45, 0.45, 0.1, 0.1);

        public QueueCounterSettings()
        {
        }

        /// <summary>A copy; the zone list is new, its zones are shared (as the crowd counter's settings copy them).</summary>
        public QueueCounterSettings(QueueCounterSettings other)
        {
            if (other == null)
                other = DefaultSettings();
            DetectionAreas = new List<DetectZoneDef>(other.DetectionAreas);
            PerspectiveSettings = other.PerspectiveSettings;
            CntMaxTotal = other.CntMaxTotal;
            CntMedTotal = other.CntMedTotal;
            HumanRect = other.HumanRect;
        }

        public static QueueCounterSettings DefaultSettings()
        {
            return new QueueCounterSettings();
        }
    }
}
