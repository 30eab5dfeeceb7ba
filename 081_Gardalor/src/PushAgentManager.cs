#if !(PUREAPP_CLN || PUREAPP_E2E)
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;

public class PushAgentManager
{
    readonly object syncRoot = new object();

    public List<Guid> RunningChannelIds
    {
        get { lock (syncRoot) { return new List<Guid>(agents.Keys); } }
    }
    
    void PushAgent_AgentDestroy(object sender, EventArgs e)
    {
        lock (syncRoot)
        {
            var agent = sender as PushAgent;
            if (agent != null)
            {
                if(agents.ContainsKey(agent.ChannelId))
                {
                    agents.Remove(agent.ChannelId);
                }
            }
        }    
    }

    void PushAgent_AgentCompleted(object sender, EventArgs e)
    {
        lock (syncRoot)
        {
            var agent = sender as PushAgent;
            if (agent != null)
            {
                var channelConfig = channelsConfigReader.FindChannelConfig(agent.ChannelId);
                if (channelConfig == null)
                {
                    log.LogInfo(
                        $"Внимание! Push канал с Id {agent.ChannelId} завершился с ошибкой, однако Канал { agent.ChannelId} не существует в конфигурации. Невозможно перезапустить push-канал.");
                    return;
                }
                var secChannel = channelConfig.ChDef;
                log.LogInfo($"Push канал {secChannel.Name} с Id {secChannel.Id} завершился с ошибкой. Попытка перезапустить канал.");

                //проводим очистку
                if(agents.ContainsKey(agent.ChannelId))
                {
                    agents.Remove(agent.ChannelId);
                }

                System.Threading.Thread.Sleep(5000);

                StartChannel(agent.ChannelId);

            }
        }
    }


    readonly Dictionary<Guid, PushAgent> agents = new Dictionary<Guid, PushAgent>();
    readonly string login;
    readonly string password;
    readonly IChannelsConfigReader channelsConfigReader;
    readonly string address;
    readonly IMcLogger log;
    public PushAgentManager(IChannelsConfigReader channelsConfigReader, string address, string login, string password)
    {
        if (channelsConfigReader == null)
            throw new ArgumentNullException("channelsConfigReader");

        this.channelsConfigReader = channelsConfigReader;
        this.address = address;
        this.login = login;
        this.password = password;
        log = LoggerFactory.GetLogger("PushAgentServer");
    }
   
    public void StartChannel(Guid channelId)
    {
        lock (syncRoot)
        {
            var channelConfig = channelsConfigReader.FindChannelConfig(channelId);
            if (channelConfig == null)
            {
                log.LogInfo($"Внимание! Канал {channelId} не существует в конфигурации. Невозможно запустить передачу данных через push-канал.");
                return;
            }
            var secChannel = channelConfig.ChDef;

            if (agents.ContainsKey(channelId))
            {
                log.LogInfo($"Внимание! Канал {secChannel.Name} c Id {secChannel.Id} уже запущен. Повторный запуск отменен.");
                return;
            }

            var agent = new PushAgent("PushAgent " + secChannel.Name, address, login, password, secChannel);

            agents.Add(channelId, agent);

            agent.AgentDestroy += PushAgent_AgentDestroy;
            agent.AgentCompleted += PushAgent_AgentCompleted;

            agent.Start();
            log.LogInfo($"Канал {secChannel.Name} c Id {secChannel.Id} запускается.");
        }            
    }

    public void StopChannel(Guid channelId)
    {
        lock (syncRoot)
        {
            var channelConfig = channelsConfigReader.FindChannelConfig(channelId);
            if (channelConfig == null)
            {
                log.LogInfo($"Внимание! Канал {channelId} не существует в конфигурации. Невозможно остановить передачу данных через push-канал.");
                return;
            }
            var secChannel = channelConfig.ChDef;

            if (!agents.ContainsKey(channelId))
            {
                log.LogInfo($"Внимание! Канал {secChannel.Name} c Id {secChannel.Id} не запущен.");
                return;
            }

            var agent = agents[channelId];

            agent.Stop();
            agents.Remove(channelId);

            log.LogInfo($"Канал {secChannel.Name} c Id {secChannel.Id} останавлен.");
        }
    }
   
    public void StopAll()
    {
        lock (syncRoot)
        {
            foreach (var channelId in agents.Keys.ToList())
               StopChannel(channelId);
        }
    }
}

#endif
