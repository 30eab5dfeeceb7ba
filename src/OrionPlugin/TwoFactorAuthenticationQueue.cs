/*
 * Pairs two-factor events from different sources that arrive within a waiting period of each
 * other. TryGetValue stores each unmatched event under both its primary and secondary keys. When
 * an event from another source finds a stored one, both are returned for handling. Stored events
 * older than the purge lifetime are swept out at intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OrionModulePlugin.Events;

namespace OrionPlugin
{
    class TwoFactorAuthenticationQueue
    {
        const int MessageQueueExpirationPeriodMs = 10 * 60 * 1000;
        const uint SecondFactorWaitingPeriodMs = 60_000;

        readonly Dictionary<string, OrionIntegrationEventArgs> _eventArgsDictionary = new Dictionary<string, OrionIntegrationEventArgs>();
        /// <summary>
        /// Passed by ref so TimeHelper can keep track of when the last purge check happened.
        /// </summary>
        int _lastExpireCheckTime;

        public bool TryGetValue(OrionIntegrationEventArgs args, out List<OrionIntegrationEventArgs> argsToHandle)
        {
            // The purge runs before the lookup, so stale entries do not match the new event.
            if (TimeHelper.IsPeriodElapsed(ref _lastExpireCheckTime, MessageQueueExpirationPeriodMs))
            { 
                RemoveExpired();
            }

            argsToHandle = new List<OrionIntegrationEventArgs>();
            OrionIntegrationEventArgs cachedArgs;
            var key = args.PrimaryKey;

            // A hit on the primary key skips the secondary lookup and goes straight to the source
            // comparison.
            if (!_eventArgsDictionary.TryGetValue(key, out cachedArgs))
            {
                _eventArgsDictionary.Add(key, args);

                key = args.SecondaryKey;
                if (!_eventArgsDictionary.TryGetValue(key, out cachedArgs))
                {
                    _eventArgsDictionary.Add(key, args);
                    // There is no match under either key, so the event waits under both keys as a
                    // first factor.
                    return false;
                }
            }

            // A repeat from the same source does not complete the pair. It only moves the waiting
            // event's time forward and keeps the original object.
            if (cachedArgs.Source == args.Source)
            {
                cachedArgs.EventTime = args.EventTime;
                return false;
            }

            // Both removals check reference equality, so entries already replaced by another event
            // stay in place.
            RemoveEntry(cachedArgs.PrimaryKey, cachedArgs);
            RemoveEntry(cachedArgs.SecondaryKey, cachedArgs);

            // If 60,000 ms have passed between the two factors, the pair is rejected. The new
            // event is stored in place of the old one, under the key that matched.
            var isExpired = TimeHelper.IsElapsed(args.EventTime, cachedArgs.EventTime, SecondFactorWaitingPeriodMs, true);
            if (isExpired)
            {
                PluginLog.Instance.LogDebug($"Second factor for {key} expired, waited since {cachedArgs.EventTime}");
                _eventArgsDictionary.Add(key, args);
                return false;
            }

            // When the match came through the secondary key, this clears the primary-key entry the
            // new event made earlier in the call.
            RemoveEntry(args.PrimaryKey, args);
            argsToHandle = new List<OrionIntegrationEventArgs> {args, cachedArgs};

            return true;
        }

        void RemoveExpired()
        {
            // The lifetime is the larger of 600,000 and 60,000 ms, which is 600,000 ms, or 10
            // minutes from UtcNow.
            var lifetime = Math.Max((uint)MessageQueueExpirationPeriodMs, SecondFactorWaitingPeriodMs);
            var now = DateTime.UtcNow;
            var expiredKeys = _eventArgsDictionary
                .Where(kvp => TimeHelper.IsElapsed(now, kvp.Value.EventTime, lifetime, true))
                .Select(kvp => kvp.Key).ToList();
            foreach (var key in expiredKeys)
            {
                _eventArgsDictionary.Remove(key);
            }

            var removed = string.Join(", ", expiredKeys);
            PluginLog.Instance.LogDebug($"Removed {expiredKeys.Count} expired keys. {removed}");
        }

        void RemoveEntry(string key, OrionIntegrationEventArgs args)
        {
            OrionIntegrationEventArgs stored;
            // Removes an entry only if it still holds this exact object, so a newer event under
            // the same key survives.
            if (_eventArgsDictionary.TryGetValue(key, out stored) && ReferenceEquals(stored, args))
            {
                _eventArgsDictionary.Remove(key);
            }
        }
    }
}
