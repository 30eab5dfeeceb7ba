using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Named loggers for the analytics and archive servers.
/// </summary>
internal static class AnalyticsLoggers
{
  public static readonly IMcLogger AnalyticsServerLogger = LoggerFactory._FlebcpnfPQyJtYB7o2ZUhOD5gffA("AnalyticsServer");
  public static readonly IMcLogger ArchiveServerLogger = LoggerFactory._FlebcpnfPQyJtYB7o2ZUhOD5gffA("ArchiveServer");
}
