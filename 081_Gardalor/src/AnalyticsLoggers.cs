/*
 * Creates two shared loggers, one for each server side, once at type initialisation.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal static class AnalyticsLoggers
{
  public static readonly IMcLogger AnalyticsServerLogger = LoggerFactory.CreateLogger("AnalyticsServer");
  public static readonly IMcLogger ArchiveServerLogger = LoggerFactory.CreateLogger("ArchiveServer");
}
