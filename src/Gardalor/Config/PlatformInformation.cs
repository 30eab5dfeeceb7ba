using System;
using Gardalor.PlatformDependent.PlatformInfo;

namespace Gardalor.Config
{
	/// <summary>
	/// The platform a server runs on: its operating system and version, and the features the platform disables.
	/// Two descriptions are equal when all three are.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PlatformInformation
	{
		public PlatformInformation(PlatformOperatingSystem operatingSystem, PlatformDisabledFeatures platformDisabledFeatures, System.Version osVersion)
		{
			OperatingSystem = operatingSystem;
			PlatformDisabledFeatures = platformDisabledFeatures;
			OsVersion = osVersion;
		}

		public PlatformOperatingSystem OperatingSystem { get; }

		public PlatformDisabledFeatures PlatformDisabledFeatures { get; }

		public System.Version OsVersion { get; }

		public override bool Equals(object obj)
		{
			return obj is PlatformInformation other && other.OperatingSystem == OperatingSystem
				&& other.PlatformDisabledFeatures == PlatformDisabledFeatures && Equals(other.OsVersion, OsVersion);
		}

		public override int GetHashCode()
		{
			return ((int)OperatingSystem * 397) ^ (int)PlatformDisabledFeatures ^ (OsVersion?.GetHashCode() ?? 0);
		}
	}
}
