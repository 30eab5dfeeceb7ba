/*
 * Caches real-time camera channels by channel Guid and creates each one on first request through
 * ServerBridge.Instance. Every access locks the dictionary, so lookups, creation, snapshots and
 * disposal do not overlap. Dispose disposes each channel and then empties the cache.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge.Common;

namespace Gate.VideoBridge.Services
{
    public class RtChannelsProvider : IService, IRtChannelsProvider
    {
        #region Properties

        private readonly Dictionary<Guid, RealTimeCameraChannel> _channelsList =
            new Dictionary<Guid, RealTimeCameraChannel>();

        #endregion

        #region Methods

        public bool IsRealTimeCameraChannelExist(Guid channelId)
        {
            lock (_channelsList)
            {
                return _channelsList.ContainsKey(channelId);
            }
        }

        public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
        {
            lock (_channelsList)
            {
                if (_channelsList.ContainsKey(channelId))
                {
                    return _channelsList[channelId];
                }

                // Creation runs inside the lock, so two threads asking for the same new id get one
                // shared channel rather than two; in return, a slow creation blocks all other
                // callers.
                RealTimeCameraChannel realTimeChannel = ServerBridge.Instance.CreateRealTimeCameraChannel(channelId);
                _channelsList.Add(channelId, realTimeChannel);
                return realTimeChannel;
            }
        }

        public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels()
        {
            lock (_channelsList)
            {
                // Returns a copy, so callers can enumerate after the lock is released without
                // seeing later additions or the clear in Dispose.
                return new List<RealTimeCameraChannel>(_channelsList.Values);
            }
        }

        public void Dispose()
        {
            lock (_channelsList)
            {
                foreach (RealTimeCameraChannel realTimeChannel in _channelsList.Values)
                {
                    realTimeChannel.Dispose();
                }
                // After Dispose the cache is empty, so a later GetRealTimeCameraChannel call
                // creates a new channel for that id.
                _channelsList.Clear();
            }
        }

        #endregion

        #region RtChannelsProvider Members

        public event Action<Guid> RtChannelAdded;

        public event Action<Guid> RtChannelRemoving;

        public event Action<Guid> RtChannelRemoved;

        public event Action<Guid> RtChannelStoped;

        public event Action<Guid> RtChannelStarted;

        #endregion
    }
}
