/*
 * Monitoring agent that takes its config reader, sampler host and Telegram sender from the agent
 * context in Construct. In Run it starts a poller, a collector and a pusher, which share one
 * MonitoringState and one ConfigCache.
 */
#region

using System;

using Gardalor.ConfigProviding;

#endregion

public class SylaFenAgent : IMonitoringAgent
{
    private ISingleServerConfigReader _singleServerConfigReader;
    private SamplerHost _samplerHost;
    private TelegramBotSender _TelegramBotSender;

    public void Construct(MonitoringAgentContext monitoringAgentContext)
    {
        _singleServerConfigReader = monitoringAgentContext.Get<ISingleServerConfigReader>();
        _samplerHost = monitoringAgentContext.Get<SamplerHost>();
        _TelegramBotSender = monitoringAgentContext.Get<TelegramBotSender>();
    }

    public void Run(MonitoredObjectContext ctx)
    {
        MonitoringState state = new MonitoringState();
        // When the sender reports no Telegram config for sending, Run returns before the cache or
        // any worker is created.
        if (_TelegramBotSender.IsEmptyTelegramConfigForSending())
            return;
        ConfigCache configCache = new ConfigCache(_singleServerConfigReader, CacheIntervalMsConnectionInfo);

        ServerInfoPoller poller = new ServerInfoPoller(state, configCache);
        poller.Start();

        MonitoringCollector collector = new MonitoringCollector(state, _samplerHost, configCache);
        collector.Start();

        MonitoringPusher pusher = new MonitoringPusher(state, configCache);
        pusher.Start();

    }

    public void Release()
    {
    }

    /// <summary>
    /// 15 seconds gives 15000 ms between config rereads, and the value is set when the agent is
    /// constructed.
    /// </summary>
    private readonly int CacheIntervalMsConnectionInfo = (int) TimeSpan.FromSeconds(15)
                                                                       .TotalMilliseconds;
}
