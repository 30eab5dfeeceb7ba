/*
 * Forwards messages to the IMcLogger in LogMgr, which OrionPluginDefinition assigns at startup.
 * Each call swallows any exception from the logger, including one from a null LogMgr, so logging
 * cannot fail a caller.
 */
using System.Reflection;
using Gardalor;

namespace OrionPlugin
{
  /// <summary>
  /// Класс работы с логером Orion
  /// </summary>
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public static class AlrLogMgr
  {
    public static IMcLogger LogMgr;
    public static void LogError(string info)
    {
      try
      {
        LogMgr.LogError(info);
      }
      catch (System.Exception)
      {
      }
    }

    public static void LogDebug(string info)
    {
      try
      {
        LogMgr.LogDebug(info);
      }
      catch (System.Exception)
      {
      }
    }

    public static void LogInfo(string info)
    {
      try
      {
        LogMgr.LogInfo(info);
      }
      catch (System.Exception)
      {
      }
    }

  }
}
