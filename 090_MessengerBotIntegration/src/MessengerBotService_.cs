/// <summary>
/// Supplies string constants that name one request and several bot messages, and resolves the base
/// URLs of two web services. The bot URL is read once from a file in the application directory,
/// falls back to a built-in default, is cached, and can be overridden through the setter. The smart
/// assistant URL comes from the debug parameters or a built-in default, and is cached and logged on
/// first read.
/// </summary>
internal sealed class RequestNames {
    public const string ProcessRequestName = "ProcessRequest";

    public RequestNames() {
    }
}

internal sealed class BotMessageNames {
    public const string SendMessageName = "SendMessage";
    public const string PostFrameName = "PostFrame";
    public const string PostServerInfoName = "PostServerInfo";
    public const string UpdateConfigName = "UpdateConfig";
    public const string PostSystemEventName = "PostSystemEvent";
    public const string DeleteSystemName = "DeleteSystem";

    public BotMessageNames() {
    }
}

internal class ServiceEndpoints : IEndpointSource, Gardalor.IService {
    const string BotUrlFileName = "BotUrl";
    const string DefaultBotUrl = "https://bot.vendor.example/";
    const string SmartAssistantServiceUrl = "https://smartassistant.vendor.example/";

    string m_botServiceUrl;
    string m_smartAssistantServiceUrl;

    public string BotUrl {
        get {
            // The cache counts only a non-empty value, so setting null or an empty string makes
            // the next read go back to the file.
            if (!string.IsNullOrEmpty(m_botServiceUrl))
                return m_botServiceUrl;

            // File content is trimmed before use. An empty file gives the default URL, which is
            // cached like any other value.
            m_botServiceUrl = ReadServiceUrlFromFile(BotUrlFileName, DefaultBotUrl,
                AppSettings.GetLogger("MessengerBotService"));

            return m_botServiceUrl;
        }
        set {
            m_botServiceUrl = value;
        }
    }

    public string SmartAssistantUrl {
        get {
            if (!string.IsNullOrEmpty(m_smartAssistantServiceUrl))
                return m_smartAssistantServiceUrl;

            var input = Gardalor.DebugParams.Instance.DebugSmartAssistantParams.WebServiceAddress;
            // A null or empty debug address selects the built-in smart assistant URL.
            m_smartAssistantServiceUrl = !string.IsNullOrEmpty(input) ? input :
                SmartAssistantServiceUrl;

            AppLog.Logger?.LogInfo("SmartAssistantServiceUrl: " + m_smartAssistantServiceUrl);
            return m_smartAssistantServiceUrl;
        }
    }

    static string ReadServiceUrlFromFile(string path, string defaultValue, Gardalor.IMcLogger logger) {
        string serviceUrl = defaultValue;
        var path1 = AppPaths.GetAppDirectory();

        // A missing file returns the default without logging anything.
        if (System.IO.File.Exists(
                System.IO.Path.Combine(path1, path))) {
            try {
                serviceUrl = System.IO.File.ReadAllText(
                    System.IO.Path.Combine(path1, path)).Trim();
                if (serviceUrl.Length == 0)
                    serviceUrl = defaultValue;
            }
            catch (System.Exception ex) {
                // If reading throws, serviceUrl still holds the default, so the log names the
                // default and the method returns it.
                logger.LogException(ex,
                    "Could not read service url from file " + path + ". Use " + serviceUrl);
            }
        }

        return serviceUrl;
    }
}
