/*
 * Carries one plate recognition as a savable event exposed to HTTP and ONVIF. It holds the plate
 * text and format, speed, reliability, the plate's box edges, owner names, car details, groups and
 * direction. Text values live in private char arrays and are read and written through string
 * properties, and the constructor sends its text through those setters. An empty or missing plate
 * text marks an unrecognized plate: IsUnrecognizedPlateEvent tests the raw field, and the
 * PlateText getter returns a localized placeholder. In that case GetDescription uses the
 * placeholder as it stands instead of the recognized-plate template.
 */
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin.Core.Events;
using Localization;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.Save | EventSaveMode.Index, "plates", EventGenerationFrequency.Medium)]
    [EventIsUsedInHttpApi]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/NumberPlateRecognized",
                        "apkbg:Analytics/NumberPlateRecognized")]
    [EventLocalizedName("AutoVPRSPlugin.PlateEvent.Recognized")]
    [EventTreePath("EventTree.Analysers", "EventTree.AutoVPRSPlugin")]
    [Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A")]
    [EventSource("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    [EventSource("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    [DistributeEventOnArchiveServer(false, true)]
    public class PlateRecognizedEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false)]
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.IsIdentified")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldIsUsedInOnvif]
        public bool IsIdentified;

        /// <summary>
        /// Carries none of the event-field attributes that the other fields here have.
        /// </summary>
        public Guid CatalogId;

        /// <summary>
        /// Kept null rather than empty when there is no text, which is what
        /// IsUnrecognizedPlateEvent and the PlateText getter test for.
        /// </summary>
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.PlateText")]
        [EventFieldSaveableOrScenariesUsable(1, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldIsUsedInOnvif]
        private char[] plateText;

        [EventFieldSaveableOrScenariesUsable(2, true)]
        private char[] plateTextFormat;

        [EventFieldSaveableOrScenariesUsable(3, false)]
        [EventFieldIsUsedInHttpApi]
        public double Speed;

        [EventFieldSaveableOrScenariesUsable(4, false)]
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Realibility")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldIsUsedInOnvif]
        public double Reliability;

        /// <summary>
        /// Exposed to the HTTP API as Left. Width is computed as R minus L, and Height as B minus
        /// T.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(5, false)]
        [EventFieldIsUsedInHttpApi("Left")]
        public double L;

        [EventFieldSaveableOrScenariesUsable(6, false)]
        [EventFieldIsUsedInHttpApi("Top")]
        public double T;

        [EventFieldSaveableOrScenariesUsable(7, false)]
        public double R;

        [EventFieldSaveableOrScenariesUsable(8, false)]
        public double B;
        [EventFieldSaveableOrScenariesUsable(9, true)]
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.LastName")]
        [EventFieldIsUsedInHttpApi]
        private char[] lastName;
        [EventFieldSaveableOrScenariesUsable(10, true)]
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.FirstName")]
        [EventFieldIsUsedInHttpApi]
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
        /// Stored as an int, and the attribute maps its value to Directions enum names for display.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(16, true)]
        [EventFieldLocalizedName("AutoVPRSPlugin.PlateEvent.Direction")]
        [EventEnumDescriptionForIntField(typeof(Directions))]
        [EventFieldIsUsedInHttpApi]
        private int direction;

        /// <summary>
        /// Both ids are optional fields, so data lacking them deserializes with null values.
        /// </summary>
        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(17, false)]
        [EventFieldIsUsedInHttpApi]
        public string ExternalId;

        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(18, false)]
        [EventFieldIsUsedInHttpApi]
        public string ExternalOwnerId;

        public string PlateText
        {
            get
            {
                // new string on a null array yields an empty string, so a null field reaches the
                // check below.
                var result = new string(plateText);
                // Reads never return empty, because an unrecognized plate reads as the localized
                // placeholder. Use IsUnrecognizedPlateEvent rather than testing this value for
                // emptiness.
                if (result == "")
                {
                    return Strings.AutoVPRSPlugin.PlateEvent.UnrecognizedPlateText;
                }
                return result;
            }
            set
            {
                // Both null and empty input store null, which keeps a single representation of no
                // text.
                this.plateText = string.IsNullOrEmpty(value) ? null : value.ToCharArray();
            }
        }

        public string PlateTextFormat
        {
            get
            {
                // A null field reads back as an empty string, with no placeholder as PlateText
                // has.
                return new string(plateTextFormat);
            }
            set
            {
                this.plateTextFormat = string.IsNullOrEmpty(value) ? null : value.ToCharArray();
            }
        }

        [EventPropertyIsUsedInHttpApi("Width")]
        public double Width => R - L;

        [EventPropertyIsUsedInHttpApi("Height")]
        public double Height => B - T;

        /// <summary>
        /// Null is stored as null and empty as an empty array, and either reads back as an empty
        /// string. The same holds for the other name, car, info and group properties below.
        /// </summary>
        public string LastName
        {
            get => new string(this.lastName);
            set => this.lastName = value?.ToCharArray();
        }

        public string FirstName
        {
            get => new string(this.firstName);
            set => this.firstName = value?.ToCharArray();
        }

        public string Patronymic
        {
            get => new string(this.patronymic);
            set => this.patronymic = value?.ToCharArray();
        }

        public string CarBrand
        {
            get => new string(this.carbrand);
            set => this.carbrand = value?.ToCharArray();
        }

        public string CarColor
        {
            get => new string(this.carcolor);
            set => this.carcolor = value?.ToCharArray();
        }

        public string AdditionalInfo
        {
            get => new string(this.additionalInfo);
            set => this.additionalInfo = value?.ToCharArray();
        }

        public string Groups
        {
            get => new string(this.groups);
            set => this.groups = value?.ToCharArray();
        }

        public int Direction
        {
            get => direction;
            set => this.direction = value;
        }

        /// <summary>
        /// Tests the raw field rather than PlateText, because that getter would substitute the
        /// non-empty placeholder.
        /// </summary>
        public bool IsUnrecognizedPlateEvent => string.IsNullOrEmpty(new string(this.plateText));

        public PlateRecognizedEvent(string plateText, string plateTextFormat, DateTime time, double l, double t, double r, double b, double speed, double reliability, int direction)
        {
            this.PlateText = plateText;
            this.PlateTextFormat = plateTextFormat;
            // Comment gets the raw argument, so for an unrecognized plate it holds what was passed
            // (null or empty), not the placeholder.
            this.Comment = plateText;
            this.EventTime = time;
            this.L = l;
            this.T = t;
            this.R = r;
            this.B = b;
            this.Speed = speed;
            this.Reliability = reliability;
            this.Direction = direction;
        }

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string messageText;
            // Unrecognized plates show the placeholder alone, while recognized ones are formatted
            // into the localized description template.
            if (this.IsUnrecognizedPlateEvent)
            {
                messageText = PlateText;
            }
            else
            {
                messageText = String.Format(Strings.UnifiedLog.EventDescriptions.PlateRecognizedDescription,
                        PlateText);
            }

            return new Gardalor.Events.EventTextDescription(messageText);
        }
    }

}
