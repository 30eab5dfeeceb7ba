/*
 * Estimates a gap size for a channel on a drive: small drives get one file length, and larger ones
 * multiply it by a channel-mode factor and a drive-size factor.
 */
using Gardalor.Config;
using MediaDescription = ArchiveMediaDescriptionKey; // the stream's layer key the mode provider reads
using DriveConfiguration = IArchiveStorage; // the drive StorageContainer hands the estimator (IGapCalculator's)

internal class StorageSizeEstimator : IGapCalculator
{
	private readonly IChannelArchiveModeProvider _channelModeProvider;

	public StorageSizeEstimator(IChannelArchiveModeProvider archiveConfigProvider)
	{
		_channelModeProvider = archiveConfigProvider;
	}

	public long CalculateGap(ArchiveContext a, DriveConfiguration driveConfig)
	{
		//MaxStorageBytes < 100GB
		if (driveConfig.StorageDrive.MaxStorageBytes < 100 * 1024.0 * 1024 * 1024)
		{
			// A drive of exactly 100 GiB is not below the threshold and takes the multiplied path.
			return driveConfig.StorageDrive.OneFileLengthInBytes;
		}

		long oneFileLengthInMb = driveConfig.StorageDrive.OneFileLengthInBytes;
		var archiveMode = GetLocationsMultiplier(a.Owner.Key);
		int onlyOnePlancticturePostProcessingCoeff = GetSizeCoefficient(driveConfig.StorageDrive.MaxStorageBytes);

		// Example: a file length of 100,000,000 on a 2 TiB drive with mode Both gives 100,000,000
		// × 4 × 2 = 800,000,000.
		return oneFileLengthInMb * archiveMode * onlyOnePlancticturePostProcessingCoeff;
	}

	private static int GetSizeCoefficient(long maxStorageBytes)
	{
		// Below 1.5 TiB gives 1, below 4 TiB gives 2, and anything larger gives 4; a size exactly
		// on a boundary gets the higher factor.
		if (maxStorageBytes < 1.5 * 1024 * 1024 * 1024 * 1024)
		{
			return 1;
		}
		else if (maxStorageBytes < 4 * 1024.0 * 1024 * 1024 * 1024)
		{
			return 2;
		}
		else return 4;
	}

	private int GetLocationsMultiplier(MediaDescription a)
	{
		int locationsMul = 1;

		if (_channelModeProvider.GetChannelArchiveMode(a) == ChannelArchiveModes.Both)
		{
			locationsMul *= 4;
		}

		return locationsMul;
	}
}
