/*
 * Hands out real-time camera channels, one per channel id and user, and creates each one the first
 * time it is asked for. Lookups for the current user go through FindRealTimeCameraChannelForUser,
 * which checks the ChannelHolder first and otherwise builds a proxy-backed channel from the
 * channel config and stores it. The provider's own lock covers find-or-create and removal, while
 * the other read methods rely only on the holder's lock.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using Gardalor.DiscreteEvents;
using Gardalor;

namespace SymeZo
{
    class GatewayRtChannelProvider : IService, IRtChannelsProvider
    {
        private readonly ICommonConfigReader _commonConfigReader;
        
        private readonly object _locker = new object();
        /// <summary>
        /// Holds the created channels, possibly several per channel id, one for each user.
        /// </summary>
        private readonly ChannelHolder _rtChannels;
        
        public GatewayRtChannelProvider(ICommonConfigReader commonConfigReader)
        {
            _commonConfigReader = commonConfigReader;
            _rtChannels = new ChannelHolder();
        }

        public bool IsRealTimeCameraChannelExist(Guid channelId)
        {
            return _rtChannels.Contains(channelId);
        }

        /// <summary>
        /// Returns the channels of every user for this id, unlike GetRealTimeCameraChannel, which
        /// returns only the current user's channel.
        /// </summary>
        public IEnumerable<RealTimeCameraChannel> GetRealTimeCameraChannels(Guid channelId)
        {
            return _rtChannels.GetChannels(channelId);
        }

        public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
        {           
            // Resolves for the current user, so each user gets a separate channel for the same id.
            return FindRealTimeCameraChannelForUser(channelId, CurrentUserContext.CurrentUser);
        }

        public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels()
        {
            // Wraps a fresh copy of the list, so later changes to the holder do not show through.
            return new System.Collections.ObjectModel.ReadOnlyCollection<RealTimeCameraChannel>(_rtChannels.GetAll());
        }

        internal RealTimeCameraChannel FindRealTimeCameraChannelForUser(Guid channelId, User user)
        {
            // The outer lock is needed because TryGetChannel and AddChannel each lock only
            // briefly. Without it, two threads could both miss, both create a channel, and the
            // second would return a channel that AddChannel never stored.
            lock (_locker)
            {
                RealTimeCameraChannel rtChannel;
                var log = LogManager.GetCurrentClassLogger("RtChannel");
                if (_rtChannels.TryGetChannel(channelId, user, out rtChannel))
                {
                    log.LogInfo($"Получили rtchannel для {user.Name}, Id = {channelId}");
                    return rtChannel;
                }

                rtChannel = CreateRtfChannel(channelId, user, new ChannelsConfigReader(_commonConfigReader), new MultiServerConfigReader(_commonConfigReader));
                // Null means no config was found. Nothing is stored in that case, so a later call
                // tries again.
                if (rtChannel != null) 
                {
                    _rtChannels.AddChannel(user, rtChannel);
                    log.LogInfo($"Создали rtchannel для {user.Name}, Id = {channelId}");
                }
                return rtChannel;
            }
        }

        internal void RemoveRtChannel(Guid channelId)
        {
            lock (_locker)
            {
                // Drops the channel for every user of this id.
                _rtChannels.Remove(channelId);
            }
        }

        private RealTimeCameraChannel CreateRtfChannel(Guid channelId, User user, IChannelsConfigReader channelsConfigReader,
              IMultiServerConfigReader multiServerConfigReader)
        {
            var channelSettings = channelsConfigReader.FindChannelConfig(channelId);
            if (channelSettings == null)
                return null;

            var channelConfig = channelSettings.ChDef;
            // The user's auth info goes to both the camera service and the command processor, so
            // proxied requests carry this user's credentials.
            var authInfo = user.GetAuthInfo();

            var connectionParameters = channelsConfigReader.ExtractProxyConnectionParameters(channelId);
            var rtChannel = new RealTimeCameraChannel(true, true)
            {
                CameraService = new ProxyCameraServiceProvider(channelsConfigReader.ServerForChannelResolver, multiServerConfigReader, connectionParameters,
                     channelConfig.ExtractSubStreamParameters(), authInfo),
                ChannelId = channelId,
                Name = channelConfig.Name,
                ChDef = channelConfig,
                EventReceiver = new EventReceiver(channelId),
                CommandProcessor = new CommandProcessor(authInfo, new ChannelsConfigReader(_commonConfigReader))
            };

            // Отключаем ненужные типы потоков.
            rtChannel.DisableStreamType(ChannelStreamTypes.SubStreamC); 
            rtChannel.DisableStreamType(ChannelStreamTypes.MdStream);
            rtChannel.DisableStreamType(ChannelStreamTypes.Event);

            // When sound is off in the channel definition, the direct audio stream and the main
            // sound stream are disabled as well.
            if (!channelConfig.IsSoundOn)
            {
                rtChannel.DisableStreamType(ChannelStreamTypes.AudioDirect);
                rtChannel.DisableStreamType(ChannelStreamTypes.SoundMainStream);
            }

            return rtChannel;
        }
    }
}
