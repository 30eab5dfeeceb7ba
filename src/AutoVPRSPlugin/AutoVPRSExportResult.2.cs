/*
 * Holds one recognized-plate row for export: the plate and its owner's names, groups, format,
 * reliability, speed, car details, channels, direction and the related event. Every property
 * passes straight through to a private field, so the fields are what gets serialized. The three
 * fields marked OptionalField may be absent from saved data and then read as null or Guid.Empty.
 * Equality and ordering use only the time and the plate text, so rows that differ in any other
 * field still count as equal and sort together.
 */
using System;
using System.Runtime.Serialization;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class AutoVPRSExportResult : IEquatable<AutoVPRSExportResult>, IComparable<AutoVPRSExportResult>
    {
        private DateTime _timeUtc;
        private string _plateText;
        private string _lastName;
        private string _firstName;
        private string _patronymic;
        private string _groups;
        private string _plateTextFormat;
        private double _reliability;
        private double _speed;
        private string _carBrand;
        private string _carColor;
        private string _channels;
        private string _direction; 
        /// <summary>
        /// The three optional fields below keep their defaults (null, Guid.Empty, null) when the
        /// data being deserialized lacks them.
        /// </summary>
        [OptionalField]
        private string _additionalInfo;
        [OptionalField]
        private Guid _channelId;
        [OptionalField]
        private PlateRecognizedEvent _plateEvent;

        public DateTime TimeUtc
        {
            get
            {
                return this._timeUtc;
            }

            set
            {
                this._timeUtc = value;
            }
        }

        public string PlateText
        {
            get
            {
                return this._plateText;
            }

            set
            {
                this._plateText = value;
            }
        }

        public string LastName
        {
            get
            {
                return this._lastName;
            }

            set
            {
                this._lastName = value;
            }
        }

        public string FirstName
        {
            get
            {
                return this._firstName;
            }

            set
            {
                this._firstName = value;
            }
        }

        public string Patronymic
        {
            get
            {
                return this._patronymic;
            }

            set
            {
                this._patronymic = value;
            }
        }

        public string Groups
        {
            get
            {
                return this._groups;
            }

            set
            {
                this._groups = value;
            }
        }

        public string PlateTextFormat
        {
            get
            {
                return this._plateTextFormat;
            }

            set
            {
                this._plateTextFormat = value;
            }
        }

        public double Reliability
        {
            get
            {
                return this._reliability;
            }

            set
            {
                this._reliability = value;
            }
        }

        public double Speed
        {
            get
            {
                return this._speed;
            }

            set
            {
                this._speed = value;
            }
        }

        public string CarBrand
        {
            get
            {
                return this._carBrand;
            }

            set
            {
                this._carBrand = value;
            }
        }

        public string CarColor
        {
            get
            {
                return this._carColor;
            }

            set
            {
                this._carColor = value;
            }
        }

        public string Channels
        {
            get
            {
                return this._channels;
            }

            set
            {
                this._channels = value;
            }
        }

        /// <summary>
        /// Direction is string value because in direction may be stored several different directions.
        /// </summary>
        public string Direction
        {
            get
            {
                return this._direction;
            }

            set
            {
                this._direction = value;
            }
        }

        public string AdditionalInfo
        {
            get
            {
                return this._additionalInfo;
            }

            set
            {
                this._additionalInfo = value;
            }
        }

        public Guid ChannelId
        {
            get
            {
                return this._channelId;
            }

            set
            {
                this._channelId = value;
            }
        }

        public PlateRecognizedEvent PlateEvent
        {
            get
            {
                return this._plateEvent;
            }

            set
            {
                this._plateEvent = value;
            }
        }

        /// <summary>
        /// Two rows match when both TimeUtc and PlateText are equal. Names, groups, speed and the
        /// other values are not compared, and the strings are compared ordinally by ==.
        /// </summary>
        public bool Equals(AutoVPRSExportResult other)
        {
            return other != null &&
                TimeUtc == other.TimeUtc &&
                PlateText == other.PlateText;
        }

        /// <summary>
        /// Orders by TimeUtc first and breaks ties by plate text. For example, two rows at the same
        /// time with plates B1 and A1 sort A1 first.
        /// </summary>
        public int CompareTo(AutoVPRSExportResult other)
        {
            if (other == null)
            {
                return -1;
            }
            var time = TimeUtc.CompareTo(other.TimeUtc);
            if (time != 0)
            {
                return time;
            }
            // An ordinal comparison compares char codes, so uppercase letters sort before
            // lowercase and no culture rules apply. A null PlateText sorts before any non-null
            // text.
            return string.Compare(PlateText, other.PlateText, StringComparison.Ordinal);
        }
    }
}
