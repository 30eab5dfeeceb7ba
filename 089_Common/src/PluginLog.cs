/*
 * Holds the host's log manager, set by InitializeLogging.
 */
using Gardalor;

public static partial class PluginLog
{
  public static IMcLogMgr LogManager { get; private set; }

  public static void InitializeLogging(IPluginHost host)
  {
    LogManager = host.GetLogManager();
  }
}
