/*
 * Defines the saved settings for detection zones and for the whole counter, and fills in defaults
 * for values that are missing or zero after deserialization. CrowdCounterSettings holds a list of
 * DetectZoneDef zones plus totals, perspective, mode and a human rectangle. Its copy constructor
 * falls back to DefaultSettings on null and to a single full-frame zone when the list is null or
 * empty. Both classes fix up fields in OnDeserialized hooks, so data saved without those fields
 * gets the same defaults as fresh settings.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using Gardalor.Analysis;
using Localization;
using Strings = Localization.Strings;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace CrowdCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    public class DetectZoneDef
    {
        string name;
        Rect zone;

        [OptionalField]
        int cntMed;
        [OptionalField]
        int cntMax;

        public DetectZoneDef()
        {
            name = "";
            // A fresh zone has no area until Zone is set; cntMed and cntMax stay 0 until a setter
            // or deserialization changes them.
            zone = Rect.Empty;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Rect Zone
        {
            get { return zone; }
            set { zone = value; }
        }

        public int CntMed
        {
            get { return cntMed; }
            set { cntMed = value; }
        }

        public int CntMax
        {
            get { return cntMax; }
            set { cntMax = value; }
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Zero counts as missing, so a zone saved with 0 comes back with 50 and 100.
            if (cntMed == 0)
                cntMed = 50;
            if (cntMax == 0)
                cntMax = 100;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class CrowdCounterSettings
    {
        /// <summary>
        /// Every instance, including one from the parameterless constructor, starts with the single
        /// default zone.
        /// </summary>
        public List<DetectZoneDef> DetectionAreas = DefaultDetectionArea();

        public PerspectiveSettings PerspectiveSettings;

        public int CntMaxTotal;
        public int CntMedTotal;

        [OptionalField]
        public CrowdCounterMode Mode;

		[OptionalField]
		public Rect HumanRect;

        public CrowdCounterSettings()
        {
        }
        public CrowdCounterSettings(CrowdCounterSettings oldSettings)
        {
            if (oldSettings == null)
                oldSettings = DefaultSettings();

            PerspectiveSettings = oldSettings.PerspectiveSettings;
            // The copied list is new, but it holds the same DetectZoneDef objects as oldSettings,
            // so editing a zone affects both.
            if (oldSettings.DetectionAreas == null || oldSettings.DetectionAreas.Count == 0)
                DetectionAreas = DefaultDetectionArea();
            else
                DetectionAreas = new List<DetectZoneDef>(oldSettings.DetectionAreas);
            CntMaxTotal = oldSettings.CntMaxTotal;
            CntMedTotal = oldSettings.CntMedTotal;
            Mode = oldSettings.Mode;
			HumanRect = oldSettings.HumanRect;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this sets a perspective, Crowd mode and a human
        /// rectangle spanning 0.45 to 0.55 on each axis, centred at 0.5; CntMaxTotal and
        /// CntMedTotal stay 0.
        /// </summary>
        public static CrowdCounterSettings DefaultSettings()
        {
            return new CrowdCounterSettings
            {
                PerspectiveSettings = new PerspectiveSettings(),
                DetectionAreas = DefaultDetectionArea(),
                Mode = CrowdCounterMode.Crowd,
				HumanRect = new Rect(0.45, 0.45, 0.1, 0.1)
            };
        }

        static List<DetectZoneDef> DefaultDetectionArea()
        {
            // The rectangle 0,0,1,1 covers the whole unit square; CntMed is left at 0 here.
            DetectZoneDef zone = new DetectZoneDef()
            {
                Zone = new Rect( 0, 0, 1, 1 ),
                Name = Strings.Plugins.CrowdCounter.DefaultZoneName + " 0",
                CntMax = 100
            };

            return new List<DetectZoneDef>()
            {
				zone
            };
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Mode and HumanRect are optional fields, so older saves load them as Nothing and
            // a zero-sized rectangle; both get the same defaults DefaultSettings uses.
            if (Mode == CrowdCounterMode.Nothing) Mode = CrowdCounterMode.Crowd;

			// Both checks are needed because Rect.Empty and default(Rect) are different values.
			if (HumanRect == Rect.Empty || HumanRect == default(Rect))
				HumanRect = new Rect(0.45, 0.45, 0.1, 0.1);
        }
    }
}
