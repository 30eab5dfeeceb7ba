/// <summary>
/// Named limits for timeouts, retries, sizes and counts. MaxFileSize and MaxArchiveSize are both
/// 2^31 bytes (2 GiB), MegabyteSize is 2^20 bytes, TimeoutMilliseconds is two minutes, and
/// MinutesPerDay is 24 × 60.
/// </summary>
internal class Limits
{
    public const long RetryDelaySeconds = 20L;
    public const int TimeoutMilliseconds = 120000;
    public const int BufferSize = 20480;
    public const int HeaderSize = 128;
    public const int EntrySize = 24;
    public const int MaxChunkCount = 300;
    public const long MaxFileSize = 2147483648L;
    public const int RetryCount = 3;
    public const double SecondsPerMinute = 60.0;
    public const int MaxRecordCount = 100000;
    public const int PageSize = 400;
    public const long MegabyteSize = 1048576L;
    public const long MaxArchiveSize = 2147483648L;
    public const int CacheSize = 128;
    public const int MaxEntries = 1000;
    public const int MaxBatchSize = 50000;
    public const int MaxAttempts = 3;
    public const int MaxParallelism = 10;
    public const int MaxBufferBytes = 500000;
    public const int MinutesPerDay = 1440;
}
