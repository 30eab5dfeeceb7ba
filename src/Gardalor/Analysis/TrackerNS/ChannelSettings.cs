using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>
    /// The tracker's settings of one channel (the analyst's channel-specific settings): its alerts (the people
    /// counter's counting line is the first alert) and when the channel's counters are reset.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ChannelSettings
    {
        public List<AlertSettings> Alerts { get; set; } = new List<AlertSettings>();

        /// <summary>The channel's own reset period and time are used instead of the general ones.</summary>
        public bool UseChannelResetCounterSettings { get; set; }

        /// <summary>The tracker's detectors find the objects (not only the motion).</summary>
        public bool UseAdvancedTracking { get; set; }

        public CntResetPeriodType CountingPeriodType { get; set; } = CntResetPeriodType.NonStop;

        /// <summary>When the counters are set to zero (local time; the period counts from it).</summary>
        public DateTime ZeroCountingTimeLocal { get; set; } = DateTime.Today;

        /// <summary>The smallest and largest object tracked (shares of the picture; the library's defaults).</summary>
        public System.Drawing.RectangleF MinZone { get; set; } = new System.Drawing.RectangleF(0f, 0f, 4500f / 65000f, 4500f / 65000f);

        public System.Drawing.RectangleF MaxZone { get; set; } = new System.Drawing.RectangleF(0f, 0f, 13500f / 65000f, 13500f / 65000f);

        /// <summary>The object size limits of the hardware tracker (shares of the picture), set from its one alert.</summary>
        public float MinIxObjWidth { get; set; }

        public float MinIxObjHeight { get; set; }

        public float MaxIxObjWidth { get; set; }

        public float MaxIxObjHeight { get; set; }

        /// <summary>One people counting alert over the default line.</summary>
        public static ChannelSettings GetDefaultSettings()
        {
            var settings = new ChannelSettings();
            settings.Alerts.Add(new AlertSettings(AlertType.PeopleCounting));
            return settings;
        }

        /// <summary>The first alert counts by optical flow along its line (else its tracks are counted).</summary>
        public static bool NeedFlowPeopleCounter(ChannelSettings settings)
        {
            return settings != null && settings.Alerts != null && settings.Alerts.Count > 0
                && settings.Alerts[0].PCMethod == PeopleCountingMethod.OpticalFlow;
        }
    }

    public enum AlertType
    {
        PeopleCounting,
        PEOPLE_COUNTING = PeopleCounting,
        /// <summary>An object enters the alert zone.</summary>
        AlertOnEnterForZone,
        /// <summary>An object stays in the alert zone longer than the alert's Time.</summary>
        LongStayInAlertZone,
        /// <summary>An object stands still in the alert zone.</summary>
        StoppedInAlertZone
    }

    /// <summary>Which crossings of a line alert: both ways, or from its first side to its second (an entry) or back.</summary>
    public enum Direction
    {
        Both,
        FirstToSecond,
        SecondToFirst,
        Enter = FirstToSecond
    }

    /// <summary>
    /// One alert of the tracker. A people counting alert: its line (Points, two points as shares of the frame's width
    /// and height), which side of it is in, what is counted and how, and the size of a person (shares of the frame).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class AlertSettings
    {
        public AlertType AlertType { get; set; }

        /// <summary>The object classes the alert reacts to (and their sub classes, as flags).</summary>
        public Gardalor.Analysis.VideoAnalysts.DetectionClasses DetectionClasses { get; set; }

        public long DetectionSubClasses { get; set; }

        /// <summary>The alert's id (its zone's id in the alert events).</summary>
        public Guid ProcessorGuid { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "";

        /// <summary>Which crossings of the line alert.</summary>
        public Direction Direction { get; set; }

        /// <summary>How long (seconds) an object stays in the zone before the alert.</summary>
        public long Time { get; set; }

        /// <summary>Only objects within the size limits (shares of the frame) alert.</summary>
        public bool WithSizes { get; set; }

        public double MinObjWidth { get; set; }

        public double MinObjHeight { get; set; }

        public double MaxObjWidth { get; set; } = 1;

        public double MaxObjHeight { get; set; } = 1;

        /// <summary>An object several persons wide counts as several when it crosses the line.</summary>
        public bool SplitBigBlobs { get; set; }

        /// <summary>The alert counts by optical flow (PCMethod).</summary>
        public bool UseOpticalFlow
        {
            get { return PCMethod == PeopleCountingMethod.OpticalFlow; }
        }

        public List<Point> Points { get; set; } = new List<Point> { new Point(0, 0.5), new Point(1, 0.5) };

        /// <summary>Crossing the line from its first side to its second is an entry (else an exit).</summary>
        public bool IsFirstDirectionEnter_PeopleCounting { get; set; } = true;

        public PeopleCountingVariant PCVariant { get; set; }

        public PeopleCountingMethod PCMethod { get; set; }

        public OpticalFlowSensitivity OFSensitivity { get; set; } = OpticalFlowSensitivity.Medium;

        public float ObjWidth_PC { get; set; } = 0.1f;

        public float ObjHeight_PC { get; set; } = 0.2f;

        /// <summary>The size of the counted clusters is scaled by it (1: as measured).</summary>
        public double OutSizeScale { get; set; } = 1;

        /// <summary>The optical flow is computed over the whole frame rather than around the line.</summary>
        public bool FullFrameOpticalFlow { get; set; }

        /// <summary>The counts are also saved to CSV files in PathToSavedPCData: summed over SavePCDataDuration, a new file each SavePCDataUnloadFrequency.</summary>
        public bool IsSavePCData { get; set; }

        public string PathToSavedPCData { get; set; } = "";

        public PeopleCountingReportPeriodDuration SavePCDataDuration { get; set; } = PeopleCountingReportPeriodDuration.Hour;

        public PeopleCountingReportPeriodDuration SavePCDataUnloadFrequency { get; set; } = PeopleCountingReportPeriodDuration.Day;

        public AlertSettings(AlertType alertType)
        {
            AlertType = alertType;
        }
    }
}
