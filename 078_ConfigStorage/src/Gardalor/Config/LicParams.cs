using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The licence values of a server as its key gives them, and whether the video wall is disabled by them.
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
