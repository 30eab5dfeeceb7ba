using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Named loggers for the analytics and archive servers.
/// </summary>
internal static class AnalyticsLoggers
{
  public static readonly IMcLogger AnalyticsServerLogger = LoggerFactory.GetLogger("AnalyticsServer");
  public static readonly IMcLogger ArchiveServerLogger = LoggerFactory.GetLogger("ArchiveServer");
}
