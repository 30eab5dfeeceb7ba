/*
 * Holds one exported plate-recognition record: timing, plate text, owner names, vehicle details,
 * channel and the originating event. It defines equality and ordering by time and plate text only.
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
		/// OptionalField lets serialized data that lacks the last three fields still deserialize,
		/// with those fields left at their defaults.
		/// </summary>
		[OptionalField]
		private string _additionalInfo;
		[OptionalField]
		private Guid _channelId;
		[OptionalField]
		private PlateRecognizedEvent _plateEvent;

		public DateTime TimeUtc
		{
			get { return _timeUtc; }
			set { _timeUtc = value;}
		}

		public string PlateText
		{
			get { return _plateText; }
			set { _plateText = value; }
		}

		public string LastName
		{
			get { return _lastName; }
			set { _lastName = value; }
		}

		public string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; }
		}

		public string Patronymic
		{
			get { return _patronymic; }
			set { _patronymic = value; }
		}

		public string Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}

		public string PlateTextFormat
		{
			get { return _plateTextFormat; }
			set { _plateTextFormat = value; }
		}

		public double Reliability
		{
			get { return _reliability; }
			set { _reliability = value; }
		}

		public double Speed
		{
			get { return _speed; }
			set { _speed = value; }
		}

		public string CarBrand
		{
			get { return _carBrand; }
			set { _carBrand = value; }
		}

		public string CarColor
		{
			get { return _carColor; }
			set { _carColor = value; }
		}

		public string Channels
		{
			get { return _channels; }
			set { _channels = value; }
		}

		public string Direction
		{
			get { return _direction; }
			set { _direction = value; }
		}

		public string AdditionalInfo
		{
			get { return _additionalInfo; }
			set { _additionalInfo = value; }
		}

		public Guid ChannelId
		{
			get { return _channelId; }
			set { _channelId = value; }
		}

		public PlateRecognizedEvent PlateEvent
		{
			get { return _plateEvent; }
			set { _plateEvent = value; }
		}

		/// <summary>
		/// Two results are equal when TimeUtc and PlateText match, whatever the owner, speed or
		/// channel fields hold; a null argument gives false.
		/// </summary>
		public bool Equals(AutoVPRSExportResult other)
		{
			if (other != null && TimeUtc == other.TimeUtc && PlateText == other.PlateText)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Orders by TimeUtc, then by ordinal PlateText. With equal times, "A1" sorts before "B2".
		/// A non-null instance sorts before null because the method returns -1.
		/// </summary>
		public int CompareTo(AutoVPRSExportResult other)
		{
			if (other == null)
			{
				return -1;
			}
			var timeComparation = TimeUtc.CompareTo(other.TimeUtc);
			if (timeComparation != 0)
			{
				return timeComparation;
			}
			return string.Compare(PlateText, other.PlateText, StringComparison.Ordinal);
		}
	}
}
