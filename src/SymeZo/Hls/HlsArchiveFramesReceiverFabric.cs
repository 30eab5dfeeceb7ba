using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo.Hls
{
    /// <summary>
    /// The gateway's receivers of a channel's archive frames: each asks the server that holds the channel for them
    /// (ArchiveFramesRequest, with the user's credentials) and hands the messages of the server's answer to its
    /// distributor, then the end of the data.
    /// </summary>
    public class HlsArchiveFramesReceiverFabric : ArchiveFramesReceiverFabric
    {
        private readonly IServerForChannelResolver _serverForChannelResolver;

        public HlsArchiveFramesReceiverFabric(IServerForChannelResolver serverForChannelResolver)
        {
            _serverForChannelResolver = serverForChannelResolver;
        }

        public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
            int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
        {
            var serverUrl = forceServerUrl;
            if (serverUrl == null)
            {
                var server = _serverForChannelResolver.FindServerByChannel(receiverParams.ChannelId);
                if (server != null)
                    serverUrl = EndpointFormatter.CreateServerUri(server.ServerNetworkInfo.Ip, server.Port);
            }
            return new ServerArchiveFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, serverUrl,
                user == null ? null : user.GetAuthInfo());
        }

        /// <summary>The channel's recorded fragments as its server lists them (GetFragmentsIntervalRequest), for a user.</summary>
        public IFragmentsProvider CreateFragmentsReceiver(AuthInfo authInfo)
        {
            return new ServerFragmentsProvider(_serverForChannelResolver);
        }

        private sealed class ServerFragmentsProvider : IFragmentsProvider
        {
            private readonly IServerForChannelResolver _serverForChannelResolver;

            public ServerFragmentsProvider(IServerForChannelResolver serverForChannelResolver)
            {
                _serverForChannelResolver = serverForChannelResolver;
            }

            /// <summary>Null when no server holds the channel.</summary>
            public List<VideoFragment> GetOriginalFragments(Guid channelId, DateTime from, DateTime to, int count, AuthInfo authInfo)
            {
                var server = _serverForChannelResolver.FindServerByChannel(channelId);
                if (server == null)
                    return null;
                var url = EndpointFormatter.CreateServerUri(server.ServerNetworkInfo.Ip, server.Port);
                var answer = ServerExecutor.Execute(new GetFragmentsIntervalRequest(url, channelId, from, to, count, ArchiveTypes.Archive, authInfo));
                var fragments = answer as IEnumerable<VideoFragment>;
                return fragments == null ? null : new List<VideoFragment>(fragments);
            }
        }

        private sealed class ServerArchiveFramesReceiver : ArchiveFramesReceiverBase
        {
            private readonly string _serverUrl;
            private readonly AuthInfo _authInfo;

            public ServerArchiveFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, string serverUrl, AuthInfo authInfo)
                : base(receiverParams, framesDistributor, maxBufferedVideoFrames)
            {
                _serverUrl = serverUrl;
                _authInfo = authInfo;
            }

            protected override void ExecuteReceiving(object state)
            {
                var receiverParams = (ArchiveFramesReceiverParams)state;
                try
                {
                    if (_serverUrl != null)
                    {
                        var request = new ArchiveFramesRequest(_serverUrl, receiverParams, MaxBufferedVideoFrames, _authInfo, ArchiveTypes.Archive);
                        foreach (var item in ServerExecutor.Send(request))
                        {
                            if (IsStopping)
                                return;
                            var message = item as ArchiveFramesMessage;
                            if (message == null)
                                continue;
                            using (message)
                                FramesDistributor.SendMessage(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.GetAppLogger().LogException(ex, "Архив канала " + receiverParams.ChannelId + " не получен");
                }
                if (!IsStopping)
                    FramesDistributor.SendMessage(new ArchiveFramesMessage(receiverParams.SessionId, FrameTypes.Video, null, null, true));
                FramesDistributor.SetCompleted(true);
            }
        }
    }

    /// <summary>Whether a channel's archive has more frames after the ones given.</summary>
    public enum UploadingStatuses
    {
        Uploading,
        NoMoreFrames
    }

    /// <summary>The next frame of an archive read (none on a timeout), and whether the archive goes on after it.</summary>
    public sealed class ArchiveFramesCollection : IDisposable
    {
        public readonly FrameRef frame;

        public ArchiveFramesCollection(FrameRef frame, UploadingStatuses uploadingStatus)
        {
            this.frame = frame;
            UploadingStatus = uploadingStatus;
        }

        public UploadingStatuses UploadingStatus { get; private set; }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
        }
    }

    /// <summary>
    /// Reads a channel's archive one frame at a time for a user: the first call starts a receiver of the fabric from
    /// the time and in the direction asked; each call takes the next frame it handed over.
    /// </summary>
    public sealed class ArchiveFramesReceiverRightInterface : IDisposable, Gardalor.Archiving.FrameCallback
    {
        private const int MaxBufferedVideoFrames = 25;

        private readonly ArchiveFramesReceiverFabric _fabric;
        private readonly Guid _channelId;
        private readonly User _user;
        private readonly BlockingCollection<ArchiveFramesMessage> _messages = new BlockingCollection<ArchiveFramesMessage>();
        private ArchiveFramesReceiverBase _receiver;
        private volatile bool _completed;

        public ArchiveFramesReceiverRightInterface(ArchiveFramesReceiverFabric fabric, Guid channelId, User user)
        {
            _fabric = fabric;
            _channelId = channelId;
            _user = user;
        }

        public ArchiveFramesCollection GetNextFrames(bool isForward, double speed, bool canSkipFrames, bool oneVideoFrameOnly,
            StreamTypes streamType, int timeoutMs, Guid groupId, SearchTypes searchType, DateTime startTime, bool forceOnlyI,
            bool forceOnlyIfromDb, bool disableOldArchive)
        {
            if (_receiver == null)
            {
                var receiverParams = new ArchiveFramesReceiverParams(groupId, _channelId, new FrameLink(_channelId, startTime), null,
                    Guid.NewGuid(), isForward, speed, canSkipFrames, forceOnlyI, forceOnlyIfromDb, oneVideoFrameOnly, searchType,
                    disableOldArchive);
                _receiver = _fabric.GetFramesReceiver(receiverParams, this, MaxBufferedVideoFrames, _user);
                _receiver.Run();
            }
            ArchiveFramesMessage message;
            if (!_messages.TryTake(out message, timeoutMs))
                return new ArchiveFramesCollection(null, _completed ? UploadingStatuses.NoMoreFrames : UploadingStatuses.Uploading);
            if (message.isEndOfData)
                return new ArchiveFramesCollection(null, UploadingStatuses.NoMoreFrames);
            return new ArchiveFramesCollection(message.frame, UploadingStatuses.Uploading);
        }

        void Gardalor.Archiving.FrameCallback.SendMessage(ArchiveFramesMessage message)
        {
            _messages.Add(message.GetCopy());
        }

        void Gardalor.Archiving.FrameCallback.SetCompleted(bool completed)
        {
            _completed = completed;
        }

        bool Gardalor.Archiving.FrameCallback.CanAcceptFrames()
        {
            return _messages.Count < MaxBufferedVideoFrames;
        }

        public void Dispose()
        {
            if (_receiver != null)
                _receiver.Stop();
            ArchiveFramesMessage message;
            while (_messages.TryTake(out message))
                message.Dispose();
        }
    }
}
