/*
 * Keeps a lock-guarded list of real-time camera channels, keyed by the pair of channel id and user
 * id, so one channel id can hold a separate channel for each user. Lookup by the pair, adding that
 * ignores a repeated pair, and removing every entry for a channel id all run under one shared
 * lock. The read methods return new lists built inside the lock, so callers can iterate them
 * without holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

namespace SymeZo
{
    class ChannelHolder
    {
        /// <summary>
        /// Binds a channel to the user it was created for. ChannelId is read from RtChannel once,
        /// in the constructor, and is not read again afterwards.
        /// </summary>
        internal class UserChannelPair
        {
            public readonly Guid ChannelId;
            public readonly Gardalor.Config.User User;
            public readonly Gardalor.RealTimeFrameProviding.RealTimeCameraChannel RtChannel;

            public UserChannelPair(Gardalor.Config.User user, Gardalor.RealTimeFrameProviding.RealTimeCameraChannel rtChannel)
            {
                User = user;
                RtChannel = rtChannel;
                ChannelId = RtChannel.ChannelId;
            }
        }

        private readonly object _locker = new object();
        /// <summary>
        /// Can hold several entries with the same channel id for different users. AddChannel keeps
        /// each (channel id, user id) pair unique.
        /// </summary>
        private readonly List<UserChannelPair> _channels = new List<UserChannelPair>();

        /// <summary>
        /// Returns false with rtChannel null when no entry matches. Any exception inside the lock,
        /// for example from a null user, is logged and also ends in false.
        /// </summary>
        public bool TryGetChannel(Guid channelId, Gardalor.Config.User user, out Gardalor.RealTimeFrameProviding.RealTimeCameraChannel rtChannel)
        {
            rtChannel = null;
            lock (_locker)
            {
                try
                {
                    if (!_channels.Any(x => x.ChannelId == channelId && x.User.Id == user.Id))
                        return false;
                    // Single would throw on two matches, but AddChannel's duplicate check keeps at
                    // most one entry per pair.
                    rtChannel = _channels.Single(x => x.ChannelId == channelId && x.User.Id == user.Id).RtChannel;
                    return true;
                }
                catch (Exception e)
                {
                    LogManager.LogEr(e, $"Не смогли получить канал из хранилища из-за ошибки. ChannelId = {channelId}, User = {user.Name}");
                }
            }

            return false;
        }

        public void AddChannel( Gardalor.Config.User user, Gardalor.RealTimeFrameProviding.RealTimeCameraChannel  rtChannel)
        {
            lock (_locker)
            {
                try
                {
                    // A repeated pair is ignored without notice, so the channel already stored
                    // stays and the new one is not kept.
                    if (_channels.Any(x => x.ChannelId == rtChannel.ChannelId && x.User.Id == user.Id))
                        return;
                    _channels.Add(new UserChannelPair(user, rtChannel));
                }
                catch (Exception e)
                {
                    LogManager.LogEr(e, $"Не смогли добавить канал в хранилища из-за ошибки. ChannelId = {rtChannel.ChannelId}, User = {user.Name}");
                }
            }
        }

        public bool Contains(Guid channelId)
        {
            lock (_locker)
            {
                // Matches on channel id alone, so an entry for any user counts.
                return _channels.Any(x => x.ChannelId == channelId);
            }
        }

        public IList<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetAll()
        {
            lock (_locker)
            {
                return _channels.Select(pair => pair.RtChannel).ToList();
            }
        }

        public List<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetChannels(Guid channelId)
        {
            var list = new List<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel>();
            lock (_locker)
            {
                list.AddRange(_channels.Where(x => x.ChannelId == channelId).Select(x => x.RtChannel));
            }
            return list;
        }

        public void Remove(Guid channelId)
        {
            lock (_locker)
            {
                // ToList takes a snapshot first, because removing from the list while enumerating
                // the Where over it would throw InvalidOperationException.
                foreach (var pair in _channels.Where(x => x.ChannelId == channelId).ToList())
                {
                    _channels.Remove(pair);
                }
            }
        }
    }
}
