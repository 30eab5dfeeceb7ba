/*
 * Pairs verification factors that come from two different sources. Each new factor is cached under
 * both its Key and its Key2. A later factor from another Source that hits either key, within
 * CleanupOldElementsPeriod of the cached factor's Time, makes TryPostProcess return true with both
 * factors. A repeat from the same Source only refreshes the cached time, and a match that comes
 * too late replaces the stale entry. The dictionary carries state from call to call, and
 * CleanupOldElements sweeps out entries older than the larger of the two time constants.
 */
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Common;
using FaceRecognition.Events;
using MacroscopSDK.Infrastructure.Events.Raw.Cognitive;
using Newtonsoft.Json;
using OrionPlugin.Tools;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using EmployeeResolveResult = FaceRecognition.Common.EmployeeResolveResult;

namespace OrionModulePlugin.Cognitive
{
    internal class FaceRecognitionReliablePostProcessor
    {
        /// <summary>
        /// 600000 ms, ten minutes. It is the period passed to IsTickExpired to trigger a sweep and,
        /// through Math.Max, the age threshold of that sweep.
        /// </summary>
        private const int _cachedKeyTimeMS = 10 * 60 * 1000;
        /// <summary>
        /// Largest allowed gap between the Time values of the two paired factors; it is also the
        /// lower bound on the cleanup threshold.
        /// </summary>
        private const uint CleanupOldElementsPeriod = 60000;
        /// <summary>
        /// One pending factor sits under two keys that point to the same instance, which is why the
        /// removals below check ReferenceEquals.
        /// </summary>
        private readonly IDictionary<string, VerificationFactor> _cachedEvents;

        public FaceRecognitionReliablePostProcessor()
        {
            _cachedEvents = new Dictionary<string, VerificationFactor>();
        }

        public bool TryPostProcess(VerificationFactor current, out List<VerificationFactor> faceRecognitionReliableItems)
        {
            var currentTimeTicks = 0;
            faceRecognitionReliableItems = new List<VerificationFactor>();
            
            if (DateTimeTools.IsTickExpired(ref currentTimeTicks, _cachedKeyTimeMS))
            {
                CleanupOldElements();
            }

            var key = current.Key;
            // Lookup goes by Key first. Only when Key misses is current stored there and Key2
            // tried, so after a Key2 hit current stays cached under Key until the check below.
            if (_cachedEvents.TryGetValue(key, out var existing) == false)
            {
                _cachedEvents.Add(key, current);
                key = current.Key2;
                if (_cachedEvents.TryGetValue(key, out existing) == false)
                {
                    _cachedEvents.Add(key, current);
                    // фактор должен быть запомнен в кеше и дождаться подтверждения вторым фактором
                    return false;
                }
            }

            // Two factors from the same Source never pair: the cached one keeps its entries and
            // takes the newer time, pushing its expiry forward.
            if (existing.Source == current.Source)
            {
                existing.Time = current.Time;
                return false;
            }

            // The matched key is removed, and so is the other key while it still holds the same factor.
            _cachedEvents.Remove(key);
            var otherKey = existing.Key == key ? existing.Key2 : existing.Key;
            if (_cachedEvents.TryGetValue(otherKey, out var other) && ReferenceEquals(other, existing))
            {
                _cachedEvents.Remove(otherKey);
            }
            // A gap beyond CleanupOldElementsPeriod rejects the pair, and current waits under the
            // freed key for a new partner; Add cannot hit a duplicate because that key was just
            // removed.
            if (DateTimeTools.IsExpired(current.Time, existing.Time, CleanupOldElementsPeriod, true))
            {
                // время истекло когда пришел второй фактор
                var logSecondFactorExpired = $"Second factor for {key} expired, waited since {existing.Time}";
                PluginEnvironment.Logger.LogDebug(logSecondFactorExpired);
                _cachedEvents.Add(key, current);
                return false;
            }

            // The current factor, cached under Key when the match was made on Key2, is consumed too.
            if (_cachedEvents.TryGetValue(current.Key, out var stored) && ReferenceEquals(stored, current))
            {
                _cachedEvents.Remove(current.Key);
            }

            // Current comes first, then the cached partner; the caller picks its item by type, not
            // by position.
            faceRecognitionReliableItems = new List<VerificationFactor> { current, existing };
            return true;
        }

        private void CleanupOldElements()
        {
            // Math.Max(600000, 60000) gives 600000. Both keys of a factor share one Time and
            // therefore expire together.
            var threshold = Math.Max((uint)_cachedKeyTimeMS, CleanupOldElementsPeriod);
            var utcNow = DateTime.UtcNow;
            var keysToRemove= _cachedEvents.Where(kvp => DateTimeTools.IsExpired(utcNow, kvp.Value.Time, threshold, true)).Select(kvp => kvp.Key).ToList();

            foreach (var k in keysToRemove)
            {
                _cachedEvents.Remove(k);
            }
            
            var str = string.Join(", ", keysToRemove);
            PluginEnvironment.Logger.LogDebug($"Removed {keysToRemove.Count} expired keys. {str}");
        }
    }
}
