/*
 * Keeps one PushChannelAgent per channel id and starts, stops and restarts them on request or on
 * agent events. Every public method and both event handlers run under one lock, so the dictionary
 * is never changed concurrently. The lock is reentrant, which lets StopAllChannels and the end
 * handler call StopChannel and StartChannel while holding it. Channel names for log messages come
 * from the channel configuration, and a channel missing from it can be neither started nor
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

public class PushAgentManager
{
    /// <summary>
    /// Returns a copy of the keys taken under the lock, so callers can iterate it while channels
    /// start or stop.
    /// </summary>
    public List<Guid> Channels
    {
        get { lock (locker) { return new List<Guid>(channelsAgents.Keys); } }
    }

    private readonly object locker = new object();

    private readonly string pushServerUserName;
    private readonly string pushServerPassword;
    private readonly IChannelsConfigReader channelsConfigReader;
    private readonly string host;
    private readonly IMcLogger logger;

    /// <summary>
    /// Maps a channel id to its running agent; the entry exists from StartChannel until
    /// StopChannel, a stream end or a stream failure removes it.
    /// </summary>
    private readonly Dictionary<Guid, PushChannelAgent> channelsAgents = new Dictionary<Guid, PushChannelAgent>();

    public PushAgentManager(IChannelsConfigReader channelsConfigReader, string address, string login, string password)
    {
        if (channelsConfigReader == null)
        {
            throw new ArgumentNullException("channelsConfigReader");
        }
        
        this.channelsConfigReader = channelsConfigReader;
        host = address;
        pushServerUserName = login;
        pushServerPassword = password;

        logger = LoggerFactory.GetMcLogger("PushAgentServer");
    }

    /// <summary>
    /// Стартует поток, в котором осуществляется захват кадров с камеры,
    /// проигрывание захваченных кадров и отправка проигранных кадров на сервер.
    /// </summary>
    /// <param name="channelId"> Id канала </param>
    public void StartChannel(Guid channelId)
    {
        lock (locker)
        {
            var channelConfig = channelsConfigReader.FindChannelConfig(channelId);
            if (channelConfig == null)
            {
                logger.LogInfo(string.Format("Внимание! Канал {0} не существует в конфигурации. Невозможно запустить передачу данных через push-канал.", channelId));
                return;
            }

            var channel = channelConfig.ChDef;
            // A second start for a running channel only logs a message, so there is at most one
            // agent per channel.
            if (channelsAgents.ContainsKey(channelId))
            {
                logger.LogInfo(string.Format("Внимание! Канал {0} c Id {1} уже запущен. Повторный запуск отменен.", channel.Name, channel.Id));
                return;
            }

            var worker = new PushChannelAgent("PushAgent " + channel.Name, host, pushServerUserName, pushServerPassword, channel);
            // Because the agent is stored before Start, an event it raises during start finds its
            // entry.
            channelsAgents.Add(channelId, worker);

            worker.OnStreamFail += WorkerOnStreamFail;
            worker.OnStreamEnd += WorkerOnStreamEnd;
            worker.Start();

            logger.LogInfo(string.Format("Канал {0} c Id {1} запускается.", channel.Name, channel.Id));
        }
    }

    /// <summary>
    /// Останавливает поток, в котором осуществляется захват кадров с камеры,
    /// проигрывание захваченных кадров и отправка проигранных кадров на сервер.
    /// </summary>
    /// <param name="channelId"> Id канала </param>
    public void StopChannel(Guid channelId)
    {
        lock (locker)
        {
            var channelConfig = channelsConfigReader.FindChannelConfig(channelId);
            if (channelConfig == null)
            {
                logger.LogInfo(string.Format("Внимание! Канал {0} не существует в конфигурации. Невозможно остановить передачу данных через push-канал.", channelId));
                return;
            }

            var channel = channelConfig.ChDef;
            if (!channelsAgents.ContainsKey(channelId))
            {
                logger.LogInfo(string.Format("Внимание! Канал {0} c Id {1} не запущен.", channel.Name, channel.Id));
                return;
            }

            // The agent is told to stop before its entry is removed; after that the dictionary no
            // longer tracks it.
            channelsAgents[channelId].OnStopped();
            channelsAgents.Remove(channelId);

            logger.LogInfo(string.Format("Канал {0} c Id {1} останавлен.", channel.Name, channel.Id));
        }
    }

    /// <summary>
    /// Останавливает все потоки, работающие с камерами.
    /// </summary>
    public void StopAllChannels()
    {
        lock (locker)
        {
            // ToList copies the keys first, because StopChannel removes entries and the dictionary
            // cannot be changed during enumeration.
            foreach (var channel in channelsAgents.Keys.ToList())
            {
                StopChannel(channel);
            }
        }
    }

    private void WorkerOnStreamEnd(object sender, EventArgs eventArgs)
    {
        lock (locker)
        {
            var channelAgent = sender as PushChannelAgent;
            if(channelAgent != null)
            {
                var channelConfig = channelsConfigReader.FindChannelConfig(channelAgent.ChannelId);
                if (channelConfig == null)
                {
                    logger.LogInfo(string.Format("Внимание! Push канал с Id {0} завершился с ошибкой, однако Канал {1} не существует в конфигурации. Невозможно перезапустить push-канал.", channelAgent.ChannelId, channelAgent.ChannelId));
                    return;
                }

                var channel = channelConfig.ChDef;
                logger.LogInfo(string.Format("Push канал {0} с Id {1} завершился с ошибкой. Попытка перезапустить канал.", channel.Name, channel.Id));
                // The old entry is removed first; otherwise StartChannel would see the id as
                // running and refuse the restart.
                if (channelsAgents.ContainsKey(channelAgent.ChannelId))
                {
                    channelsAgents.Remove(channelAgent.ChannelId);
                }

                // The five-second pause happens inside the lock, so other start and stop calls
                // wait until the restart is done.
                Thread.Sleep(5000);
                StartChannel(channelAgent.ChannelId);
            }
        }
    }

    private void WorkerOnStreamFail(object sender, EventArgs eventArgs)
    {
        lock (locker)
        {
            var channelAgent = sender as PushChannelAgent;
            if (channelAgent != null)
            {
                // A failure only drops the entry and does not restart the channel, unlike a stream
                // end.
                if (channelsAgents.ContainsKey(channelAgent.ChannelId))
                {
                    channelsAgents.Remove(channelAgent.ChannelId);
                }
            }
        }
    }
}
