/*
 * Estimates a per-file size for a channel in a repository. Repositories below 100 GiB use the
 * configured one-file length as it stands. Larger ones multiply that length by 4 for channels in
 * Hot archive mode and by a factor of 1, 2 or 4 that grows with the maximum storage size.
 */
using Gardalor.Config;
using Gardalor.DataService.Interfaces.Archive;

internal class FileSizeEstimator : IRecordSizeCalculator
{
    private readonly IChannelModeProvider _channelModeProvider;

    public FileSizeEstimator(IChannelModeProvider channelModeProvider)
    {
        _channelModeProvider = channelModeProvider;
    }

    public long EstimateFileSize(ChannelDescriptor channel, IArchiveRepository repository)
    {
        // The L suffix keeps the 100 GiB constant in long arithmetic. As an int expression it
        // would overflow.
        if (repository._ga7fCo2zVOFhD5bm24Kf6wfBwo.MaxStorageBytes < 100L * 1024 * 1024 * 1024)
        {
            return repository._ga7fCo2zVOFhD5bm24Kf6wfBwo.OneFileLengthInBytes;
        }

        long oneFileLength = repository._ga7fCo2zVOFhD5bm24Kf6wfBwo.OneFileLengthInBytes;
        int modeFactor = GetArchiveModeFactor(channel._w5HbPLqy76bRuTY0PxQlAeU0ENH._0EGKTWIiFFBGttbIiOu2ubPQShf._zxVg15cyaX4ckEVab2cUgB5vQlo);
        int storageFactor = GetStorageFactor(repository._ga7fCo2zVOFhD5bm24Kf6wfBwo.MaxStorageBytes);

        // For example, a 256 MiB file length, a Hot channel and 2 TiB of storage give 256 × 4 × 2
        // = 2048 MiB. The largest multiplier is 16.
        return oneFileLength * modeFactor * storageFactor;
    }

    private static int GetStorageFactor(long maxStorageBytes)
    {
        // Casting 1024 to long makes the whole product long. Without it, 1536 GiB would overflow
        // int.
        if (maxStorageBytes < 1536 * (long) 1024 * 1024 * 1024)
        {
            return 1;
        }

        if (maxStorageBytes < 4096 * (long) 1024 * 1024 * 1024)
        {
            return 2;
        }

        return 4;
    }

    private int GetArchiveModeFactor(MediaDescription mediaDescription)
    {
        int factor = 1;

        // With ChannelArchiveModeProvider, unknown channels and lookup failures count as Hot and
        // therefore get the factor of 4.
        if (_channelModeProvider.GetChannelArchiveMode(mediaDescription) == ChannelArchiveModes.Hot)
        {
            factor *= 4;
        }

        return factor;
    }
}
