/*
 * Resolves two service base URLs lazily and caches each in a field. The bot URL comes from the
 * trimmed text of a file in the application data folder, or else a built-in default, and SetBotUrl
 * can replace it at any time. The smart assistant URL comes from the debug settings, or else a
 * default, and is logged when first resolved.
 */
using System;
using System.IO;

namespace MessengerBotIntegration
{
  /// <summary>
  /// Сочетает интерфейсы <see cref="Gardalor.IService" />
  /// </summary>
  internal class MessengerBotService2 : MessengerBotServiceBase, Gardalor.IService, IServicesUrlsHolder
  {
    private const string BotUrlFileName = "BotUrl";
    private const string DefaultBotUrl = "https://bot.vendor.example/";
    private const string DefaultSmartAssistantUrl = "https://smartassistant.vendor.example/";
    private string _botUrl;
    private string _smartAssistantUrl;

    public string GetBotUrl()
    {
      // Null and empty both count as unresolved, so passing either to SetBotUrl makes the next
      // call read the file again.
      if (!string.IsNullOrEmpty(_botUrl))
      {
        return _botUrl;
      }

      _botUrl = ReadUrlFromFile(BotUrlFileName,
        DefaultBotUrl, LoggerFactory.GetLogger("MessengerBotService"));

      return _botUrl;
    }

    public void SetBotUrl(string c)
    {
      _botUrl = c;
    }

    public string GetSmartAssistantUrl()
    {
      if (!string.IsNullOrEmpty(_smartAssistantUrl))
      {
        return _smartAssistantUrl;
      }

      var url = Gardalor.DebugParams.Instance.DebugSmartAssistantParams.WebServiceAddress;

      _smartAssistantUrl = !string.IsNullOrEmpty(url) ? url : DefaultSmartAssistantUrl;

      SmartAssistantLoggers.ServiceLogger?.LogInfo($"SmartAssistantServiceUrl: {_smartAssistantUrl}");

      return _smartAssistantUrl;
    }

    private static string ReadUrlFromFile(string c, string g, Gardalor.IMcLogger s)
    {
      // A missing file gives the default without logging; only read errors are logged, and they
      // then fall through to the default.
      if (!File.Exists(Path.Combine(AppDataLocator.GetAppDataPath(), c)))
      {
        return g;
      }

      try
      {
        // The file text is trimmed, so a trailing newline or spaces stay out of the URL; an empty
        // file gives the default.
        var url = File.ReadAllText(Path.Combine(AppDataLocator.GetAppDataPath(), c)).Trim();
        return url.Length == 0 ? g : url;
      }
      catch (Exception x)
      {
        s.LogException(x, $"Could not read service url from file {c}. Use {g}");
      }

      return g;
    }
  }
}
