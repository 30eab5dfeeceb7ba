/*
 * Pairs verification factors from different sources that refer to the same person. A factor with
 * no match is stored under both its id key and its name key, so a later factor can match it by
 * either one. A match removes the stored factor and returns both factors unless they are too far
 * apart in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MacroscopSDK;

internal class PendingFactorTracker
{
    private const int ProMessageShowTime = 600000;

    private readonly Dictionary<string, VerificationFactor> _factorsBuffer
        = new Dictionary<string, VerificationFactor>();

    private const uint CleanExpiredKeyTimeout = 60 * 1000;

    public bool TryMatch(VerificationFactor incomingFactor, out List<VerificationFactor> factors)
    {
        var lastCleanupTime = 0;
        factors = new List<VerificationFactor>();
           
        if (lastCleanupTime.HasEnoughTimePassed(ProMessageShowTime))
        {
            RemoveExpiredKeys();
        }
        
        // The id key is tried first, and only when it is absent is the incoming factor stored
        // under that key and the name key tried.
        var key = incomingFactor.IdFactor;

        if (!_factorsBuffer.TryGetValue(key, out var factor))
        {
            _factorsBuffer.Add(key, incomingFactor);
            
            key = incomingFactor.NameFactor;
            // When the name matches here, the incoming factor is already stored under its id key
            // and stays there on the same-source and expired paths below.
            if (!_factorsBuffer.TryGetValue(key, out factor))
            {
                _factorsBuffer.Add(key, incomingFactor);
                return false;
            }
        }

        // A repeat from the same source keeps the older stored factor and only gives it the new
        // event time, which extends its wait.
        if (factor.Source == incomingFactor.Source)
        {
            factor.EventTime = incomingFactor.EventTime;
            return false;
        }
        
        // The matched factor's entries are removed whether or not the pair is still within the window.
        RemoveEntriesOf(factor);

        // When HasEnoughTimePassed reports more than the 60-second timeout between the two times,
        // the incoming factor takes the matched key in place of the stored one.
        if (incomingFactor.EventTime.HasEnoughTimePassed(factor.EventTime, CleanExpiredKeyTimeout, true))
        {
            var message = $"Second factor for {key} expired, waited since {factor.EventTime}";
            OrionIntegrationPlugin.Logger.LogDebug(message);
            
            _factorsBuffer.Add(key, incomingFactor);
            return false;
        }

        // Removes any entry the incoming factor gained above, for example its id key when the
        // match came by name.
        RemoveEntriesOf(incomingFactor);

        factors = new List<VerificationFactor> { incomingFactor, factor };
        return true;
    }

    /// <summary>
    /// Keys are found by reference, so a factor stored under both its id and its name loses both
    /// entries.
    /// </summary>
    private void RemoveEntriesOf(VerificationFactor target)
    {
        var keys = _factorsBuffer
            .Where(kvp => ReferenceEquals(kvp.Value, target))
            .Select(kvp => kvp.Key)
            .ToList();

        foreach (var k in keys)
        {
            _factorsBuffer.Remove(k);
        }
    }

    /// <summary>
    /// Removes every entry for which HasEnoughTimePassed reports the larger limit, 600000 ms,
    /// between its event time and DateTime.UtcNow.
    /// </summary>
    private void RemoveExpiredKeys()
    {
        var now = DateTime.UtcNow;
        var keysToRemove = _factorsBuffer
            .Where(kvp => now.HasEnoughTimePassed(kvp.Value.EventTime,
            Math.Max(ProMessageShowTime, CleanExpiredKeyTimeout),true))
            .Select(kvp => kvp.Key)
            .ToList();

        foreach (var keyToRemove in keysToRemove)
        {
            _factorsBuffer.Remove(keyToRemove);
        }

        string keysRemoved = string.Join(", ", keysToRemove);
        OrionIntegrationPlugin.Logger.LogDebug($"Removed {keysToRemove.Count} expired keys. {keysRemoved}");
    }
}
