using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The licence values of a server as its key gives them, and whether the video wall is disabled by them. The
	/// key's first values are the counts it allows (cameras, servers, reserved channels), its edition and the
	/// product it is for; a key that gives fewer values allows none of the missing ones. A time-limited licence
	/// carries the date it runs out (TimeLimit).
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
			ProductType = (ProductTypes)ValueAt(ProductTypeIndex);
		}

		private const int MaxCamerasIndex = 0;

		private const int MaxServersIndex = 1;

		private const int MaxReservedChannelsIndex = 2;

		private const int EditionIndex = 3;

		private const int ProductTypeIndex = 4;

		public int MaxCameras { get; set; }

		public int MaxServers { get; set; }

		public int MaxReservedChannels { get; set; }

		/// <summary>The channel counts of the analysts and functions a server reports it is licensed for (none unless set).</summary>
		public int MaxSoundChannels { get; set; }

		public int MaxPTZChannels { get; set; }

		public int MaxFaceDetectorChannels { get; set; }

		public int MaxInteractiveSearchChannels { get; set; }

		public int MaxFaceRecognChannels { get; set; }

		/// <summary>The most persons the face database may hold (FaceRecognDatabaseSizeRequestProcessor); no key value gives it.</summary>
		public int MaxFaceRecognDatabaseSize { get; set; }

		public int MaxPlateRecognChannels { get; set; }

		public int MaxPeopleCntChannels { get; set; }

		public int MaxTrackingChannels { get; set; }

		public int MaxCrowdCountingChannels { get; set; }

		public int MaxHeatMapChannels { get; set; }

		public int MaxQueueCounterChannels { get; set; }

		public int MaxAbandonedObjectChannels { get; set; }

		public int MaxFireAndSmokeChannels { get; set; }

		public int MaxPersonalControlChannels { get; set; }

		public int MaxLoudSoundChannels { get; set; }

		public int MaxFishEyeChannels { get; set; }

		public int MaxLannoNiaChannels { get; set; }


		/// <summary>
		/// The number of the edition the key grants (ProductEditions); 0 when it names none.
		/// </summary>
		public int Edition { get; set; }

		/// <summary>
		/// The product the key is for (ProductTypes); 0 when it names none.
		/// </summary>
		public ProductTypes ProductType { get; set; }

		/// <summary>
		/// The day the licence runs out; null for a licence without a time limit.
		/// </summary>
		public DateTime? TimeLimit { get; set; }

		/// <summary>
		/// TimeLimit as text for the server's messages; empty without a time limit.
		/// </summary>
		public string TimeLimitStringValue
		{
			get { return TimeLimit.HasValue ? TimeLimit.Value.ToShortDateString() : string.Empty; }
		}

		private int ValueAt(int index)
		{
			return index < _values.Count ? _values[index] : 0;
		}

		public bool IsVideoWallDisabled { get; set; }

		/// <summary>
		/// The features this licence leaves out (MultiServerFeaturesInfoProcessor): its videowall flag; monitoring and the
		/// REST API, which no licence value names, left out as the storage's registered DisabledFeaturesInfo leaves them.
		/// </summary>
		public DisabledFeaturesInfo GetDisabledFeaturesInfo()
		{
			return new DisabledFeaturesInfo(IsVideoWallDisabled, true);
		}

		/// <summary>Whether the licence grants the Dortevik integration (configurator's licence viewer).</summary>
		public bool DortevikIntegration { get; set; }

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
