/*
 * Resolves two service base addresses lazily and caches each in its own field. The bot service
 * address comes from a text file in the service data directory, falling back to a built-in
 * default. The smart assistant address comes from the debug parameters, falling back to its own
 * default. Each getter resolves only while its field is null or empty, so later reads return the
 * cached string.
 */
using System;
using Gardalor;

internal class AssistantUrlService : BotServiceBase, IService
{
  private const string BotUrlFileName = "BotUrl";
  private const string DefaultBotServiceUrl = "https://bot.vendor.example/";
  private const string DefaultSmartAssistantUrl = "https://smartassistant.vendor.example/";
  private string _botServiceUrl;
  private string _smartAssistantUrl;

  public string BotServiceUrl
  {
    get
    {
      if (!string.IsNullOrEmpty(this._botServiceUrl))
        return this._botServiceUrl;
      this._botServiceUrl = AssistantUrlService.ReadServiceUrl(BotUrlFileName, DefaultBotServiceUrl, ServiceRegistry.GetLogger("MessengerBotService"));
      return this._botServiceUrl;
    }
    set
    {
      // Assigning null or an empty string makes the next get read the file again.
      this._botServiceUrl = value;
    }
  }

  public string SmartAssistantUrl
  {
    get
    {
      if (!string.IsNullOrEmpty(this._smartAssistantUrl))
        return this._smartAssistantUrl;
      string c = DebugParams.Instance.DebugSmartAssistantParams.WebServiceAddress;
      // A non-empty debug WebServiceAddress overrides the default; the choice is logged once per
      // resolution, and not at all when BotServiceLog.Logger is null.
      this._smartAssistantUrl = string.IsNullOrEmpty(c) ? DefaultSmartAssistantUrl : c;
      BotServiceLog.Logger?.LogInfo(string.Format("SmartAssistantServiceUrl: {0}", (object) this._smartAssistantUrl));
      return this._smartAssistantUrl;
    }
  }

  /// <summary>
  /// Returns the file's text trimmed, or the default g when the file is missing, empty or cannot be
  /// read.
  /// </summary>
  private static string ReadServiceUrl(string c, string g, IMcLogger s)
  {
    // A missing file counts as no setting and is not logged; only failures while reading reach the
    // logger.
    if (!System.IO.File.Exists(System.IO.Path.Combine(ServicePaths.GetDataDirectory(), c)))
      return g;
    try
    {
      string url = System.IO.File.ReadAllText(System.IO.Path.Combine(ServicePaths.GetDataDirectory(), c)).Trim();
      return url.Length == 0 ? g : url;
    }
    catch (Exception ex)
    {
      s.LogException(ex, string.Format("Could not read service url from file {0}. Use {1}", (object) c, (object) g));
    }
    return g;
  }
}
