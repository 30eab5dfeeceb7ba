/*
 * Builds the network-facing part of the monitoring server. Construct resolves the monitoring
 * plugins, monitoring behaviour, frame decoder, archive receiver factory and client behaviour from
 * the service locator and stores them in static properties. It then creates a NetServer on the
 * given port, with an AgentProcess as its behaviour, registers a resolver that finds the server
 * handling a channel, and starts the NetServer. Run does nothing, and Release stops the NetServer
 * if Construct created it.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Monitoring;
using Common;
using MacroscopSDK;
using Gardalor.QueuedFileWriting;
using Gardalor.QueueLib;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

namespace Gardalor.MonitoringServer
{
    /// <summary>Билдер для ссервера видеонаблюдения.</summary>
    internal class MonitoringServerBuilder : ComponentBuilder
    {
        private readonly IMcLogger _logger;

        /// <summary>
        ///     Текущий порт.
        /// </summary>
        private readonly int _port;

        /// <summary>Список плагинов.</summary>
        internal static IEnumerable<IMonitoringPlugin> MonitoringPlugins { get; private set; }
        /// <summary>Часть, выполнящая методы поведения мониторинга и не занимающаяся мониторингом</summary>		
        internal static IMonitoringBehaviour MonitoringBehaviour { get; private set; }

        /// <summary>Фабрика ресиверов для поолучения кадров с серверов и из баз данных</summary>
        internal static IArchiveFramesReceiverFabric ArchiveFramesReceiverFabric { get; private set; }

        /// <summary>Декодер.</summary>
        internal static FrameDecodingService FrameDecodingService { get; private set; }

        internal static ClientBehaviour ClientBehaviour { get; private set; }

        /// <summary>
        /// Created once when the type is first used and shared by everything that reads this
        /// property.
        /// </summary>
        internal static ClientServerService ClientServerService { get; } = new ClientServerService();

        private NetServer _netServer;

        public MonitoringServerBuilder(IMcLogger logger, int port)
        {
            _port = port;
            _logger = logger;
        }

        /// <summary>Метод, который создает экземпляры необходимых классов. </summary>        
        public void Construct(IServiceLocator serviceLocator)
        {
            MonitoringPlugins = serviceLocator.ResolveAll<IMonitoringPlugin>();

            // Resolved separately from the concrete FrameDecodingService below. This one goes only
            // to AgentProcess, and whether both are the same object depends on the locator's
            // registrations.
            var frameDecodingService = serviceLocator.Resolve<IFrameDecodingService>();

            FrameDecodingService = serviceLocator.Resolve<FrameDecodingService>();
            MonitoringBehaviour = serviceLocator.Resolve<IMonitoringBehaviour>();
            // Resolved with TryResolve, unlike the other dependencies, which use Resolve or
            // ResolveAll.
            ArchiveFramesReceiverFabric = serviceLocator.TryResolve<IArchiveFramesReceiverFabric>();
            ClientBehaviour = serviceLocator.Resolve<ClientBehaviour>();


            var agentProcess = new AgentProcess(frameDecodingService);
            // The authenticator is given an empty AuthInfo array.
            var netServer = _netServer = new NetServer(_port, "NetworkServer", new Authenticator(new AuthInfo[0]));
            netServer.Behaviour = agentProcess;
            netServer.Services = serviceLocator;
            netServer.Init(MonitoringServerApp.GetCurrentDownloadPath());
            // The channel-to-server resolver is registered before StartAndRun, so it is in place
            // once the server is running.
            MonitoringServerApp.SetServerForChannelResolver(new MonitoringServerApp.GetServerForChannelResolver(MyServerForChannelResolver));
            netServer.StartAndRun();
            _logger.LogInfo("Запустили веб-сервер.");
        }

        /// <summary>Запуск всех логических устройств, реализующих системы.</summary>        
        public void Run(ApplicationTerminator appTerminator)
        {
        }

        /// <summary>Освобождение ресурсов всех запущенных логических устройств, систем и других объектов.</summary>
        public void Release()
        {
            // Does nothing if Construct never created the NetServer.
            _netServer?.Stop();
        }

        private static SecServer MyServerForChannelResolver(Guid channelId)
        {
            SecServer srv = null;
            // Configs are searched in dictionary order, null configs are skipped, and the first
            // config that knows the channel wins. If none knows it, an exception naming the
            // channel ID is thrown.
            foreach (var config in AgentMain.CmnConfigs.Values)
            {
                srv = config?.GetServerByChannel(channelId);
                if (srv != null)
                {
                    return srv;
                }
            }
            throw new GardalorException("Не удалось найти сервер, на котором обрабатывается канал: " + channelId);
        }
    }
}
