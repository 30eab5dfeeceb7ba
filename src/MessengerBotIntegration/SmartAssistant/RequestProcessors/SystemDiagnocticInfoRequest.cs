/*
 * Collects diagnostic snapshots from every server the requesting user's group may configure and
 * returns them as one OK payload. For each allowed server, a task on a shared aggregator sends a
 * ServerDiagnosticInfoRequest with its own timeout and adds the reply to a concurrent bag. A
 * server that fails is logged and replaced by a placeholder marking it invalid, with all its
 * channels broken. The method waits for every task and then clears the aggregator before building
 * the payload. A user whose group cannot configure gets an empty list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Util;
using Gardalor.Config;
using Gardalor.ClientServer;
using MessengerBotIntegration.SmartAssistant.Types;
using Gardalor.MessengerBotIntegration.DataTransferObject;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    [Serializable]
    [GardalorSerializable]
    internal class ServerDiagnosticInfoRequest : SingleObjectRequest
    {
        /// <summary>
        /// Sent with an empty Guid and default auth info; the receiving processor does not require
        /// authentication.
        /// </summary>
        public ServerDiagnosticInfoRequest(ServerUrls serverUrls) :
            base(serverUrls, Guid.Empty, AuthInfo.GetDefault())
        {
        }
    }

    internal class SystemDiagnocticInfoRequestProcessor 
        : SmartAssistantReplyingRequestProcessor<PayloadWrapper<List<ServerInfoResponse>>>
    {
        /// <summary>
        /// Applied to each server request separately, so one slow server cannot hold a reply longer
        /// than this, whatever limit the aggregator wait uses.
        /// </summary>
        private const int ServerDiagnosticInfoRequestTimeoutMs = 7000;

        private readonly IAuthorizator _authorizator;
        private readonly IMultiServerConfigProvider _multiServerConfigProvider;
        private readonly IMcLogger _logger = SmartAssistantLoggers.ServiceLogger;

        /// <summary>
        /// One aggregator per processor instance; it is cleared after each wait so finished tasks
        /// don't pile up if the instance runs again.
        /// </summary>
        private readonly TaskAggregator _serverDiagInfoRequestsTasksAggregator = new TaskAggregator();

        internal SystemDiagnocticInfoRequestProcessor(ISmartAssistantClient smartAssistantConnection, Gardalor.MessengerBotIntegration.DataTransferObject.SmartAssistantRequest smartAssistantRequest, IMultiServerConfigProvider multiServerConfigProvider,
            IAuthorizator authorizator) :
            base(smartAssistantConnection, smartAssistantRequest)
        {
            _multiServerConfigProvider = multiServerConfigProvider;
            _authorizator = authorizator;
        }

        protected override async Task<PayloadWrapper<List<ServerInfoResponse>>> ProcessRequestAsync()
        {
            CommonConfig fullCommonConfig = _multiServerConfigProvider.GetFullConfig();

            var availableToConfigureServers = GetAvailableToConfigureServers(fullCommonConfig);

            // A concurrent bag is used because the server tasks add results at the same time; the
            // result order doesn't follow server order.
            var results = new ConcurrentBag<ServerInfoResponse>();
            foreach (var server in availableToConfigureServers)
            {
                // Each iteration's foreach variable is captured fresh, so every task gets its own
                // server.
                _serverDiagInfoRequestsTasksAggregator.StartNew($"Request server({server.Ip}) info Task", 
                    () => RequestServerDiagnosticInfoAndAggregate(server, fullCommonConfig, results ));
            }

            // Passes -1 as the wait limit; each task ends on its own request timeout or error.
            await _serverDiagInfoRequestsTasksAggregator.WaitAllAsync(-1);

            _serverDiagInfoRequestsTasksAggregator.Clear();

            var payload = new PayloadWrapper<List<ServerInfoResponse>>
            {
                Code = HttpStatusCode.OK,
                ErrorMessage = string.Empty,
                Payload = results.ToList()
            };

            return payload;
        }

        private IEnumerable<SecServer> GetAvailableToConfigureServers(CommonConfig commonConfig)
        {
            var user = _authorizator.TryGetAuthenticatedUser(UserAuthInfo);
            
            IEnumerable<SecServer> availableToConfigureServers = commonConfig.Servers;

            // Without configure rights the method returns an empty list, and the payload is then
            // an empty list with code OK.
            if (!user.Group.CanConfigure)
            {
                return Enumerable.Empty<SecServer>();
            }

            var allowedToConfigureServers = commonConfig.GetAllowedToConfigureServersForUserGroup(user.Group.Id);
            var hashSet = new HashSet<Guid>(allowedToConfigureServers);
            // Keeps only servers whose id is in the group's allowed set. For example, servers A, B
            // and C with allowed ids {A, C} give A and C. The hash set keeps each lookup
            // constant-time.
            availableToConfigureServers = availableToConfigureServers.Where(server => hashSet.Contains(server.Id));

            // Materialised so the filter isn't run again each time the caller enumerates the
            // result.
            return availableToConfigureServers.ToList();
        }

        private void RequestServerDiagnosticInfoAndAggregate(SecServer server, CommonConfig fullConfig, ConcurrentBag<ServerInfoResponse> results)
        {
            try
            {             
                var networkProtocol = NetworkProtocolProvider.GetNetworkProtocol();
                var request = new ServerDiagnosticInfoRequest(server.GetServerUrls(networkProtocol))
                {
                    TimeoutMs = ServerDiagnosticInfoRequestTimeoutMs
                };
                // The cast goes through object so it compiles whatever Execute's declared return
                // type is. A reply of another type throws InvalidCastException, which the catch
                // turns into a placeholder.
                var response = (ServerInfoResponse)(object)ServerExecutor.Execute(request);

                results.Add(response);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, $"Ошибка при запросе информации о сервере {server.Name}. (69B6ABCB-FEDA-4C64-9768-8E23636C610F)");
                // Every failure, including a timeout or a bad cast, still adds an entry, so the
                // payload has one entry per allowed server.
                var emptyServerDiagnosticInfo = CreateUnavailableServerDiagnosticInfo(server, fullConfig);
                results.Add(emptyServerDiagnosticInfo);
            }
        }

        private ServerInfoResponse CreateUnavailableServerDiagnosticInfo(SecServer server, CommonConfig fullConfig)
        {
            var serverId = server.Id;

            var serverChannels = fullConfig.GetServerChannels(serverId);

            // The placeholder counts every channel as broken. For a server with 4 channels it
            // gives total 4, broken 4 and all four names, with ServerState Invalid and the
            // server's own name and id.
            return new ServerInfoResponse() {
                ChannelsInfo = new ChannelsInfo
                {
                    TotalChannelsCount = serverChannels.Count,
                    BrokenChannelsCount = serverChannels.Count,
                    BrokenChannelsName = serverChannels.Select(x => x.Name).ToList()
                },
                ServerInfo = new ServerInfo
                {
                    ServerState = ServerStates.Invalid,
                    ServerName = server.Name
                },
                ServerId = serverId
            };
        }
    }
}
