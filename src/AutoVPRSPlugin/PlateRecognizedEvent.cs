/*
 * Event raised for each plate read: plate text and format, bounding box, speed, reliability,
 * direction, owner and vehicle data, and parking counters. Text fields are stored as char arrays
 * behind string properties. A null array reads back as an empty string, except PlateText, which
 * substitutes a localized "unrecognized" text. IsUnrecognizedPlateEvent and GetDescription rely on
 * that difference to word the log entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin.Core;
using AutoVPRSPlugin.Core.Events;
using Localization;
using Strings = Localization.Strings;

namespace AutoVPRSPlugin
{
	[Serializable]
	[Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A")]
	[EventLocalizedName("AutoVPRSPlugin.PlateEvent.Recognized")]
	[EventSource("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
	[EventSource("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
	[EventTreePath("EventTree.Analysers", "EventTree.AutoVPRSPlugin")]
	[DistributeEventOnArchiveServer(false, true)]
	[EventIsUsedInOnvif("tns1:VideoAnalytics/NumberPlateRecognized", "apkbg:Analytics/NumberPlateRecognized")]
	[EventIsUsedInHttpApi]
	[EventSaveable(EventSaveMode.Always, "plates", EventGenerationFrequency.High)]
	[GardalorSerializable]
	public class PlateRecognizedEvent : RawEvent
	{
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.IsIdentified")]
		[EventFieldSaveableOrScenariesUsable(0, isSaveable: false)]
		[EventFieldIsUsedInOnvif]
		[EventFieldIsUsedInHttpApi]
		public bool IsIdentified;

		public Guid CatalogId;

		/// <summary>
		/// Empty or null input is stored as null, so the raw field, not the property, tells a
		/// missing plate apart.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(1, true, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.PlateText")]
		[EventFieldIsUsedInOnvif]
		[EventFieldIsUsedInHttpApi]
		private char[] plateText;

		[EventFieldSaveableOrScenariesUsable(2, true)]
		private char[] plateTextFormat;

		[EventFieldSaveableOrScenariesUsable(3, isSaveable: false)]
		[EventFieldIsUsedInHttpApi]
		public double Speed;

		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Realibility")]
		[EventFieldSaveableOrScenariesUsable(4, isSaveable: false)]
		[EventFieldIsUsedInOnvif]
		[EventFieldIsUsedInHttpApi]
		public double Reliability;

		/// <summary>
		/// L, T, R and B are the box edges; Width is R minus L and Height is B minus T, so L=10 and
		/// R=50 give Width 40.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(5, isSaveable: false)]
		[EventFieldIsUsedInHttpApi("Left")]
		public double L;

		[EventFieldSaveableOrScenariesUsable(6, isSaveable: false)]
		[EventFieldIsUsedInHttpApi("Top")]
		public double T;

		[EventFieldSaveableOrScenariesUsable(7, isSaveable: false)]
		public double R;

		[EventFieldSaveableOrScenariesUsable(8, isSaveable: false)]
		public double B;

		[EventFieldSaveableOrScenariesUsable(9, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.LastName")]
		[EventFieldIsUsedInHttpApi]
		private char[] lastName;

		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(10, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.FirstName")]
		private char[] firstName;

		[EventFieldSaveableOrScenariesUsable(11, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Patronymic")]
		[EventFieldIsUsedInHttpApi]
		private char[] patronymic;

		[EventFieldSaveableOrScenariesUsable(12, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Brand")]
		[EventFieldIsUsedInHttpApi]
		private char[] carbrand;

		[EventFieldSaveableOrScenariesUsable(13, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Color")]
		[EventFieldIsUsedInHttpApi]
		private char[] carcolor;

		[EventFieldSaveableOrScenariesUsable(14, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.AdditionalInfo")]
		[EventFieldIsUsedInHttpApi]
		private char[] additionalInfo;

		[EventFieldSaveableOrScenariesUsable(15, true)]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Group")]
		[EventFieldIsUsedInHttpApi]
		private char[] groups;

		/// <summary>
		/// Stored as a plain int, with Directions supplying its display names.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(16, true)]
		[EventEnumDescriptionForIntField(typeof(Directions))]
		[EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Direction")]
		[EventFieldIsUsedInHttpApi]
		private int direction;

		/// <summary>
		/// This field and the parking fields after it are OptionalField, so serialized data without
		/// them deserializes with null, zero or false.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(17, isSaveable: false)]
		[OptionalField]
		[EventFieldIsUsedInHttpApi]
		public string ExternalId;

		[EventFieldSaveableOrScenariesUsable(18, isSaveable: false)]
		[EventFieldIsUsedInHttpApi]
		[OptionalField]
		public string ExternalOwnerId;

		[EventFieldSaveableOrScenariesUsable(19, isSaveable: false)]
		[EventFieldLocalizedName("AutoVPRSPlugin.EventsViewer.ParkingTimeSec")]
		[OptionalField]
		public double ParkingTimeSec;

		[EventFieldSaveableOrScenariesUsable(20, isSaveable: false)]
		[EventFieldLocalizedName("AutoVPRSPlugin.EventsViewer.ParkingTimeExceeded")]
		[OptionalField]
		public bool ParkingTimeExceeded;

		[EventFieldSaveableOrScenariesUsable(21, isSaveable: false)]
		[EventFieldLocalizedName("AutoVPRSPlugin.EventsViewer.InitCount")]
		[OptionalField]
		public int CurrentParkingCount;

		[EventFieldSaveableOrScenariesUsable(22, isSaveable: false)]
		[EventFieldLocalizedName("AutoVPRSPlugin.EventsViewer.ParkingCapacityReached")]
		[OptionalField]
		public bool CapacityExceeded;

		/// <summary>
		/// new string on a null array yields "", so both a null and an empty plate read back as the
		/// localized unrecognized-plate text, never as "".
		/// </summary>
		public string PlateText
		{
			get
			{
				var plate = new string(plateText);
				if (plate == "")
				{
					return Strings.AutoVPRSPlugin.PlateEvent.UnrecognizedPlateText;
				}
				return plate;
			}
			set
			{
				plateText = !string.IsNullOrEmpty(value)
					? value.ToCharArray()
					: null;
			}
		}

		/// <summary>
		/// Unlike PlateText, a missing format reads back as "" with no substitute text.
		/// </summary>
		public string PlateTextFormat
		{
			get { return new string(plateTextFormat); }
			set
			{
				plateTextFormat = !string.IsNullOrEmpty(value)
					? value.ToCharArray()
					: null;
			}
		}

		[EventPropertyIsUsedInHttpApi("Width")]
		public double Width => R - L;
		[EventPropertyIsUsedInHttpApi("Height")]
		public double Height => B - T;

		/// <summary>
		/// These setters keep null as null and turn "" into an empty array; either way the getter
		/// returns "".
		/// </summary>
		public string LastName
		{
			get { return new string(lastName); }
			set { lastName = value?.ToCharArray(); }
		}

		public string FirstName
		{
			get { return new string(firstName); }
			set { firstName = value?.ToCharArray(); }
		}

		public string Patronymic
		{
			get { return new string(patronymic); }
			set { patronymic = value?.ToCharArray(); }
		}

		public string CarBrand
		{
			get { return new string(carbrand); }
			set { carbrand = value?.ToCharArray(); }
		}

		public string CarColor
		{
			get { return new string(carcolor); }
			set { carcolor = value?.ToCharArray(); }
		}

		public string AdditionalInfo
		{
			get { return new string(additionalInfo); }
			set { additionalInfo = value?.ToCharArray(); }
		}

		public string Groups
		{
			get { return new string(groups); }
			set { groups = value?.ToCharArray(); }
		}

		public int Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		/// <summary>
		/// Reads the raw field because PlateText never returns an empty string for a missing plate.
		/// </summary>
		public bool IsUnrecognizedPlateEvent => string.IsNullOrEmpty(new string(plateText));

        /// <summary>
        /// Comment receives the raw plateText argument, so for an unrecognized plate it holds that
        /// null or empty value rather than the substitute text.
        /// </summary>
        public PlateRecognizedEvent(string plateText, string plateTextFormat, DateTime time, double l, double t, double r, double b, double speed, double reliability, int direction)
        {
            PlateText = plateText;
            PlateTextFormat = plateTextFormat;
            Comment = plateText;
            EventTime = time;
            L = l;
            T = t;
            R = r;
            B = b;
            Speed = speed;
            Reliability = reliability;
            Direction = direction;
        }

        /// <summary>
        /// An unrecognized plate's message is just the substitute text; otherwise the plate is
        /// formatted into the recognized-plate description.
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			string message;
			if (IsUnrecognizedPlateEvent)
			{
				message = PlateText;
			}
			else
			{
				message = string.Format(Strings.UnifiedLog.EventDescriptions.PlateRecognizedDescription, PlateText);
			}
			return new EventTextDescription(message);
		}
	}
}
