using System.Configuration;
using Gardalor.Wmi;

/// <summary>
/// The agent's settings, from the appSettings of the agent's configuration file (MonitoringAgent.exe.config).
/// </summary>
public static class AgentSettings
{
    /// <summary>The service's name, display name and description ("MonitoringAgent" when none is set).</summary>
    public static string ServiceInstanceName
    {
        get { return ConfigurationManager.AppSettings["ServiceInstanceName"] ?? "MonitoringAgent"; }
    }

    /// <summary>The bot the agent's alert messages go through.</summary>
    public static string TelegramBotToken
    {
        get { return ConfigurationManager.AppSettings["TelegramBotToken"]; }
    }

    /// <summary>The chat the alert messages go to.</summary>
    public static string TelegramChatId
    {
        get { return ConfigurationManager.AppSettings["TelegramChatId"]; }
    }
}

/// <summary>Registers the sampler of this machine's load.</summary>
public class SamplerModule : AgentModule
{
    public override void RegisterConfigReader(ServiceRegistry registry, ModuleContext context)
    {
        registry.RegisterInstance(new SamplerHost());
    }
}

/// <summary>Gives the agent this machine's management interface.</summary>
public class SamplerHost
{
    private readonly WmiAccessor _wmi = new WmiAccessor();

    public WmiAccessor GetWmi()
    {
        return _wmi;
    }
}

/// <summary>Registers the sender of the agent's alert messages.</summary>
public class TelegramModule : AgentModule
{
    public override void RegisterConfigReader(ServiceRegistry registry, ModuleContext context)
    {
        registry.RegisterInstance(new TelegramBotSender(AgentSettings.TelegramBotToken, AgentSettings.TelegramChatId));
    }
}

/// <summary>The sender of the agent's alert messages: a bot and the chat it writes to.</summary>
public class TelegramBotSender
{
    private readonly string _botToken;
    private readonly string _chatId;

    public TelegramBotSender(string botToken, string chatId)
    {
        _botToken = botToken;
        _chatId = chatId;
    }

    /// <summary>True when the bot or the chat is not set.</summary>
    public bool IsEmptyTelegramConfigForSending()
    {
        return string.IsNullOrEmpty(_botToken) || string.IsNullOrEmpty(_chatId);
    }
}
