using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The licence values of a server as its key gives them, and whether the video wall is disabled by them. The
	/// key's first values are the counts it allows (cameras, servers, reserved channels) and its edition; a key
	/// that gives fewer values allows none of the missing ones.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class LicParams
	{
		private readonly List<int> _values;

		public LicParams()
			: this(new int[0])
		{
		}

		public LicParams(IList<int> values)
		{
			_values = new List<int>(values);
			MaxCameras = ValueAt(MaxCamerasIndex);
			MaxServers = ValueAt(MaxServersIndex);
			MaxReservedChannels = ValueAt(MaxReservedChannelsIndex);
			Edition = ValueAt(EditionIndex);
		}

		private const int MaxCamerasIndex = 0;

		private const int MaxServersIndex = 1;

		private const int MaxReservedChannelsIndex = 2;

		private const int EditionIndex = 3;

		public int MaxCameras { get; set; }

		public int MaxServers { get; set; }

		public int MaxReservedChannels { get; set; }

		/// <summary>
		/// The number of the edition the key grants (ProductEditions); 0 when it names none.
		/// </summary>
		public int Edition { get; set; }

		private int ValueAt(int index)
		{
			return index < _values.Count ? _values[index] : 0;
		}

		public bool IsVideoWallDisabled { get; set; }

		public IList<int> GetLicValues()
		{
			return _values.AsReadOnly();
		}

		/// <summary>
		/// True when the other parameters differ from these in any value; null differs from any parameters.
		/// </summary>
		public bool IsLicenseParamsChanged(LicParams other)
		{
			if (other == null)
				return true;
			return IsVideoWallDisabled != other.IsVideoWallDisabled || !_values.SequenceEqual(other._values);
		}
	}
}
