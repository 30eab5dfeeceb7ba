/*
 * Keeps one process-wide set of people-counting zones with a ZoneCounter per zone, both guarded by
 * one lock. UpdateZones syncs the set to an incoming list so that counters outlive edits to a
 * zone. Callers then look up zones by channel and read or set counts by zone id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.TrackerNS;

internal sealed class CountingZoneRegistry
{
    #region Fields

    private static readonly Lazy<CountingZoneRegistry> s_instance = new Lazy<CountingZoneRegistry>(() => new CountingZoneRegistry());

    private readonly List<PeopleCountingZone> _countingZones;
    /// <summary>
    /// Holds one entry per zone in _countingZones, keyed by ZoneId, and UpdateZones keeps the two
    /// collections in step.
    /// </summary>
    private readonly Dictionary<Guid, ZoneCounter> _counters;
    /// <summary>
    /// Guards both collections, and every public instance method locks it.
    /// </summary>
    private readonly object _syncRoot;
    #endregion

    #region Constructors

    public CountingZoneRegistry()
    {
        _countingZones = new List<PeopleCountingZone>();
        _counters = new Dictionary<Guid, ZoneCounter>();
        _syncRoot = new object();
    }
    #endregion

    #region Properties

    public static CountingZoneRegistry Instance
    {
        get { return s_instance.Value; }
    }
    #endregion

    #region Methods

    public void UpdateZones(IReadOnlyList<PeopleCountingZone> zones)
    {
        lock (_syncRoot)
        {
            var incomingZoneIds = zones.Select(z => z.ZoneId).ToList();
            var existingZoneIds = _countingZones.Select(z => z.ZoneId).ToList();
            // For example, stored {A, B} and incoming {B, C} give removed {A} and added {C}, so B
            // is kept.
            var removedZoneIds = existingZoneIds.Where(id => !incomingZoneIds.Contains(id)).ToList();
            var addedZoneIds = incomingZoneIds.Where(id => !existingZoneIds.Contains(id)).ToList();

            if (removedZoneIds.Count > 0)
            {
                foreach (var zoneId in removedZoneIds)
                {
                    _counters.Remove(zoneId);
                }
                _countingZones.RemoveAll(z => removedZoneIds.Contains(z.ZoneId));
            }

            var keptZones = _countingZones
                .Where(z => incomingZoneIds.Contains(z.ZoneId))
                .Where(z => !addedZoneIds.Contains(z.ZoneId))
                .Where(z => !removedZoneIds.Contains(z.ZoneId))
                .ToList();

            // Each kept zone is swapped for the incoming object itself and moved to the list end,
            // while its counter stays, so the count survives the update.
            foreach (var existingZone in keptZones)
            {
                var updatedZone = zones.FirstOrDefault(z => z.ZoneId == existingZone.ZoneId);
                if (updatedZone != null)
                {
                    _countingZones.Remove(existingZone);
                    _countingZones.Add(updatedZone);
                }
            }

            if (addedZoneIds.Count > 0)
            {
                // New zones are built from the incoming ones and each gets a zero counter, but a
                // new ZoneId listed twice in zones makes Add throw ArgumentException.
                var addedZones = zones.Where(z => addedZoneIds.Contains(z.ZoneId)).Select(z => new PeopleCountingZone(z));
                _countingZones.AddRange(addedZones);
                foreach (var zoneId in addedZoneIds)
                {
                    _counters.Add(zoneId, new ZoneCounter());
                }
            }
        }
    }

    public List<PeopleCountingZone> TryGetCountingZones(Guid channelId)
    {
        lock (_syncRoot)
        {
            // Returns a new list, which is empty when no zone lists the channel, and the zone
            // objects in it are shared.
            return _countingZones.Where(z => z.AttachedChannels.Contains(channelId)).ToList();
        }
    }

    public void SetCurrentCount(Guid zoneId, long currentCount)
    {
        lock (_syncRoot)
        {
            var zone = _countingZones.FirstOrDefault(z => z.ZoneId == zoneId);
            if (zone == null)
            {
                // An unknown id is ignored and no counter is created for it.
                return;
            }
            _counters[zone.ZoneId].CurrentCount = currentCount;
        }
    }

    public ZoneCounter GetCounter(Guid zoneId)
    {
        lock (_syncRoot)
        {
            // Throws KeyNotFoundException for an unknown id, and the returned counter is live and
            // is read or written outside the lock.
            return _counters[zoneId];
        }
    }
    #endregion
}
