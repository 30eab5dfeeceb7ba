/*
 * Decides, per drive key, whether a thinning request passes. ThinningRateLimiter gets the key's
 * layer from the rule provider and lets the request through when that layer is disabled. Otherwise
 * it admits the request only if none was recorded for the key before, or if enough time has passed
 * since the last admitted timestamp. It then stores the new timestamp in a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;

class ThinningRequest
{
    public readonly bool SkipRateLimit;
    public readonly DateTime Timestamp;
    public readonly ArchiveDrive Key;

    public ThinningRequest(ArchiveDrive a, bool b, DateTime t)
    {
        Key = a;
        SkipRateLimit = b;
        Timestamp = t;            
    }

}

class ThinningRateLimiter
{
    const double FPS_COMPARISON_EPSILON = 0.00000001;

    readonly IThinningRuleProvider _thinningRuleProvider;
    readonly ConcurrentDictionary<ArchiveDrive, DateTime> _alreadyThinnedChannelDates;

    public ThinningRateLimiter(IThinningRuleProvider a)
    {
        if (a == null) throw new ArgumentNullException("thinningRuleProvider");

        _thinningRuleProvider = a;
        _alreadyThinnedChannelDates = new ConcurrentDictionary<ArchiveDrive, DateTime>();
    }

    public bool IsAllowed(ThinningRequest a)
    {
        var key = a.Key;
        var rule = _thinningRuleProvider.FindEntry(key);
        if (!rule.IsEnabled) return true;

        // For an enabled layer, a request flagged SkipRateLimit is refused and the stored time
        // stays as it was.
        if (a.SkipRateLimit) return false;

        return CheckChannelIsAlreadyPassedForThisTimePeriod(key, rule, a);
    }

    private bool CheckChannelIsAlreadyPassedForThisTimePeriod(ArchiveDrive key, ThinningLayer rule, ThinningRequest a)
    {
        DateTime timeUtc;
        // The first request seen for a key is always admitted, and its timestamp becomes the
        // reference.
        if (!_alreadyThinnedChannelDates.TryGetValue(key, out timeUtc))
        {
            Complete(key, a);
            return true;
        }

        // The period is 1/RequiredFps seconds. At 0.5 fps it is 2 s, so after an admitted 10:00:00
        // a request at 10:00:01.5 is refused and one at 10:00:02 is admitted. A zero fps is raised
        // to the epsilon, which gives 1e8 s.
        var secondsInLongestPeriod = 1 / Math.Max(rule.RequiredFps, FPS_COMPARISON_EPSILON);
        // A timestamp earlier than the stored one gives a negative span, so the request is refused
        // and the stored time is kept.
        var isCompleted = (a.Timestamp - timeUtc).TotalSeconds >= secondsInLongestPeriod;
        if (isCompleted)
        {
            Complete(key, a);
        }

        return isCompleted;
    }

    private void Complete(ArchiveDrive key, ThinningRequest a)
    {
        _alreadyThinnedChannelDates[key] = a.Timestamp;
    }
}

class RuleTimestamp
{
    public readonly ArchiveDrive Key;
    public readonly DateTime Timestamp;

    public RuleTimestamp(ArchiveDrive a, DateTime b)
    {
        Key = a;
        Timestamp = b;
    }
}
