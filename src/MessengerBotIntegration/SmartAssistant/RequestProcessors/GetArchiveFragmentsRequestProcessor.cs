/*
 * Collects the recorded fragments of one camera around a requested UTC time from three archive
 * types and replies with them as one set without duplicates. ProcessRequestAsync reads the server
 * configuration and starts three parallel tasks through TaskAggregator: Archive and Database go to
 * the camera's main server, and Reserve goes to its reserved server. Each task runs
 * GetFragmentsFromServer, which calls GetFragments to read the local archive when the server is
 * this one, or to query the remote server over HTTP when it is not. All tasks add their results to
 * one shared ConcurrentBag, which is read only after the wait.
 */
namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;

    using Gardalor;
    using Gardalor.Archiving;
    using Gardalor.ClientServer;
    using Gardalor.Config;
    using Gardalor.ConfigProviding;
    using Gardalor.MessengerBotIntegration.DataTransferObject;
    using Gardalor.NewArchive;
    using Gardalor.Util;

    using MessengerBotIntegration.SmartAssistant.RequestParameters;
    using MessengerBotIntegration.SmartAssistant.Types;
    using MessengerBotIntegration.SmartAssistant.Types.RestTypes;

    /// <inheritdoc />
    internal class GetArchiveFragmentsRequestProcessor : SmartAssistantReplyingRequestProcessor<GetArchiveFragmentsRequestParameters, PayloadWrapper<IEnumerable<ArchiveFragment>>>
    {
        /// <summary>
        /// The archive reader of this video server, taken once from the provider, is used only by
        /// GetLocalFragments.
        /// </summary>
        private readonly ArchiveReader _archiveReader;
        private readonly IMcLogger _logger = SmartAssistantLoggers.ServiceLogger;
        private readonly IServersConfigReader _serversConfigReader;

        /// <summary>
        /// Several tasks add to this bag at the same time, which is why it is a ConcurrentBag.
        /// Nothing ever clears it, so it holds everything added during this instance's lifetime.
        /// </summary>
        private readonly ConcurrentBag<ArchiveFragment> _rudeRecordFragments = new ConcurrentBag<ArchiveFragment>();

        private readonly IVideoServerProvider _videoServerProvider;

        /// <inheritdoc />
        public GetArchiveFragmentsRequestProcessor(ISmartAssistantClient smartAssistantConnection, SmartAssistantRequest smartAssistantRequest, IVideoServerProvider videoServerProvider, IServersConfigReader serversConfigReader)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            _videoServerProvider = videoServerProvider;
            _serversConfigReader = serversConfigReader;
            _archiveReader = _videoServerProvider.ArchiveReader;
        }

        /// <inheritdoc />
        protected override async Task<PayloadWrapper<IEnumerable<ArchiveFragment>>> ProcessRequestAsync(GetArchiveFragmentsRequestParameters request)
        {
            // The configuration is read once and passed to all three tasks, so they resolve
            // servers from the same snapshot.
            var serversConfig = _serversConfigReader.GetConfig();

            // The main ServerId serves the Archive and Database lookups, and ReservedServerId
            // serves the Reserve lookup. An empty id makes GetFragments return nothing for that
            // task.
            var archiveServerId = serversConfig.ChannelBindings[request.CameraId].ServerId;
            var alarmServerId = serversConfig.ChannelBindings[request.CameraId].ReservedServerId;

            var taskAggregator = new TaskAggregator();
            // Each task catches its own exceptions inside GetFragmentsFromServer, so one
            // unreachable server does not stop the other two from adding fragments.
            taskAggregator.StartNew(string.Empty, () => GetFragmentsFromServer(archiveServerId, request.CameraId, ArchiveTypes.Archive, request.RequestedDateTimeUtc, serversConfig));
            taskAggregator.StartNew(string.Empty, () => GetFragmentsFromServer(alarmServerId, request.CameraId, ArchiveTypes.Reserve, request.RequestedDateTimeUtc, serversConfig));
            taskAggregator.StartNew(string.Empty, () => GetFragmentsFromServer(archiveServerId, request.CameraId, ArchiveTypes.Database, request.RequestedDateTimeUtc, serversConfig));
            // The same 15000 value is used as TimeoutMs on each remote request.
            await taskAggregator.WaitAllAsync(15000);
            // The same span can be reported by more than one archive type or server. The HashSet
            // keeps one copy of each, as judged by ArchiveFragment's equality.
            var hashSet = new HashSet<ArchiveFragment>();
            foreach (var fragment in _rudeRecordFragments)
            {
                if (!hashSet.Contains(fragment))
                {
                    hashSet.Add(fragment);
                }
            }

            // The code is always OK with an empty error, even when every source failed or returned
            // nothing. Failures show up only in the log.
            var result = new PayloadWrapper<IEnumerable<ArchiveFragment>>
            {
                Code = HttpStatusCode.OK,
                ErrorMessage = string.Empty,
                Payload = hashSet
            };
            return result;
        }

        /// <summary>
        /// Routes by server id. Guid.Empty gives an empty result, this server's own ServerUid reads
        /// the local archive, and any other id is looked up in the configuration and queried
        /// through its URLs.
        /// </summary>
        private IEnumerable<ArchiveFragment> GetFragments(Guid serverId, Guid cameraId, ArchiveTypes archiveTypes, DateTime requestedDateTimeUtc, ServersConfig serversConfig)
        {
            if (serverId == Guid.Empty)
            {
                return Enumerable.Empty<ArchiveFragment>();
            }

            if (_videoServerProvider.ServerUid == serverId)
            {
                return GetLocalFragments(cameraId, archiveTypes, requestedDateTimeUtc);
            }

            var server = serversConfig.Servers.FirstOrDefault(server => server.Id == serverId);
            var urls = server.GetServerUrls();
            return GetRemoteFragments(urls, cameraId, archiveTypes, requestedDateTimeUtc);
        }

        private IEnumerable<ArchiveFragment> GetRemoteFragments(ServerUrls serverUrls, Guid cameraId, ArchiveTypes archiveTypes, DateTime requestedDateTimeUtc)
        {
            IEnumerable<ArchiveFragment> fragmentsTuple = Enumerable.Empty<ArchiveFragment>();
            var request = new GetFragmentsRudeRequest(serverUrls,
                                                      cameraId,
                                                      archiveTypes,
                                                      MediaTypes.Video,
                                                      requestedDateTimeUtc,
                                                      UserAuthInfo)
                          {
                              TimeoutMs = 15000
                          };
            using (var videoServerHttpClient = new VideoServerHttpClient(request))
            {
                // Any reply other than a VideoFragment array, including null, gives an empty
                // result.
                if (!(videoServerHttpClient.SendRequestAndGetData() is VideoFragment[] fragments))
                {
                    return fragmentsTuple;
                }
                // Each fragment's bounds come from its begin and end link timestamps. ToList runs
                // the projection now, while the HTTP client is still alive.
                fragmentsTuple = fragments.Select(fragment => new ArchiveFragment(fragment.begLink.timestmp, fragment.endLink.timestmp)).ToList();

                return fragmentsTuple;
            }
        }

        private IEnumerable<ArchiveFragment> GetLocalFragments(Guid cameraId, ArchiveTypes archiveTypes, DateTime requestedDateTimeUtc)
        {
            IEnumerable<ArchiveFragment> fragmentsTuple = Enumerable.Empty<ArchiveFragment>();
            var mediaKey = new MediaRequest(archiveTypes, MediaTypes.Video, cameraId);
            using (var mediaReader = _archiveReader.GetMediaReader(mediaKey))
            {
                // A null reader means there is no media for this camera and archive type, so the
                // result is empty rather than an error.
                if (mediaReader == null)
                {
                    return fragmentsTuple;
                }
                var fragments = mediaReader.FindFragmentsRude(requestedDateTimeUtc);
                if (fragments != null)
                {
                    // ToList reads the fragments while the media reader is still open, before the
                    // using block disposes it.
                    fragmentsTuple = fragments.Select(fragment => new ArchiveFragment(fragment.FromTimeUtc, fragment.ToTimeUtc)).ToList();
                }
            }

            return fragmentsTuple;
        }

        /// <summary>
        /// Adds every fragment from one source to the shared bag. If an exception occurs, it logs
        /// the server, camera and archive type and swallows the error. Fragments added before the
        /// exception stay in the bag.
        /// </summary>
        private void GetFragmentsFromServer(Guid serverId, Guid cameraId, ArchiveTypes archiveTypes, DateTime requestedDateTimeUtc, ServersConfig serversConfig)
        {
            try
            {
                var fragments = GetFragments(serverId, cameraId, archiveTypes, requestedDateTimeUtc, serversConfig);
                foreach (var fragment in fragments)
                {
                    _rudeRecordFragments.Add(fragment);
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, $"Ошибка при получении фрагментов с сервера {serverId}. Идентификатор камеры: {cameraId}. Тип архива: {archiveTypes}");
            }
        }
    }
}
