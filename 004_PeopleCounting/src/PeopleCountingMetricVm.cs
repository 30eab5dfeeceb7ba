/*
 * Keeps the live people-counting display state: entry and exit counts as text, a warning, and one
 * child view model per counting zone. SetZones is the entry point for new zone data. It rebuilds
 * the child list when an unseen zone Id arrives and otherwise copies the new counts into the
 * existing children. Each child's ZoneCountResetRequested delegate is rewired whenever Zones is
 * replaced, so a count reset inside any zone is forwarded through this class's own
 * ZoneCountResetRequested with the zone Id and the new count. Zones in count edit mode are
 * shielded from incoming data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;

public class PeopleCountingMetricVm : BaseViewModel
{
    public string InPeopleCount
    {
        get => NotifyPropertyGet(() => InPeopleCount);
        set => NotifyPropertySet(() => InPeopleCount, value);
    }

    public string OutPeopleCount
    {
        get => NotifyPropertyGet(() => OutPeopleCount);
        set => NotifyPropertySet(() => OutPeopleCount, value);
    }

    public PeopleCountingVariant PeopleCountingVariant
    {
        get => NotifyPropertyGet(() => PeopleCountingVariant);
        set => NotifyPropertySet(() => PeopleCountingVariant, value);
    }

    public string WarningText
    {
        get => NotifyPropertyGet(() => WarningText);
        set => NotifyPropertySet(() => WarningText, value);
    }

    public bool ZoneCountEnabled
    {
        get => NotifyPropertyGet(() => ZoneCountEnabled);
        set => NotifyPropertySet(() => ZoneCountEnabled, value);
    }

    /// <summary>
    /// Replacing the collection detaches the forwarding handler from every old child and attaches
    /// it to every new one, so only current children can reach OnZoneCountResetRequested; the
    /// reattach reads Zones back through the getter after it is stored.
    /// </summary>
    public ObservableCollection<PeopleCountingPositiveZoneMetricVm> Zones
    {
        get => NotifyPropertyGet(() => Zones);
        set
        {
            if (Zones != null)
            {
                foreach (var z in Zones)
                {
                    z.ZoneCountResetRequested -= OnZoneCountResetRequested;
                }
            }
            NotifyPropertySet(() => Zones, value);
            if (Zones == null)
                return;
            foreach (var z in Zones)
                z.ZoneCountResetRequested += OnZoneCountResetRequested;
        }
    }

    /// <summary>
    /// Raised with a zone Id and the count assigned to it; fed only by the children wired in the
    /// Zones setter.
    /// </summary>
    public Action<Guid, long> ZoneCountResetRequested;

    public PeopleCountingMetricVm()
    {
        // A dash stands for counts not yet received.
        InPeopleCount = "-";
        OutPeopleCount = "-";
    }

    /// <summary>
    /// Example: with zones X and Y shown, data for X and Y updates their counts in place, while
    /// data that contains a new zone Z rebuilds the whole list.
    /// </summary>
    public void SetZones(IReadOnlyList<Tuple<PeopleCountingZone, long>> zoneData)
    {
        var needToRecreate = NeedToRecreateZones(zoneData);
        if (needToRecreate)
            RecreateZones(zoneData);
        else
            UpdateZones(zoneData);
    }

    /// <summary>
    /// Returns true when Zones is null or when any incoming ZoneId has no child with that Id.
    /// Existing children whose Id is absent from zoneData do not cause a rebuild, and an empty
    /// zoneData returns false once Zones exists.
    /// </summary>
    private bool NeedToRecreateZones(IReadOnlyList<Tuple<PeopleCountingZone, long>> zoneData)
    {
        var needToRecreate = false;
        if (Zones == null)
            return true;
        foreach(var data in zoneData)
        {
            var newZone = true;
            foreach(var z in Zones)
            {
                if(z.Id == data.Item1.ZoneId)
                {
                    newZone = false;
                    break;
                }
            }
            if (newZone)
            {
                needToRecreate = true;
                break;
            }
        }
        return needToRecreate;
    }

    private void RecreateZones(IReadOnlyList<Tuple<PeopleCountingZone, long>> zoneData)
    {
        // Enabled up front; it is reset below only if the rebuilt list is empty.
        ZoneCountEnabled = true;
        // The Select is deferred, so child view models are constructed only if the collection
        // below is actually built.
        var metrics = zoneData.Select(d => new PeopleCountingPositiveZoneMetricVm(d.Item1, d.Item2));
        if(Zones != null)
        {
            // While any child is editing its count, the rebuild is skipped so the typed value is
            // kept; NeedToRecreateZones still returns true, so the next SetZones call tries again.
            bool needRecreateZones = Zones.Any(z => z.CountEditModeEnabled);
            if (needRecreateZones)
                return;
        }
        // Example: an empty zoneData with no prior Zones yields an empty list, and
        // ZoneCountEnabled then becomes false.
        Zones = new ObservableCollection<PeopleCountingPositiveZoneMetricVm>(metrics);
        if (Zones.Count == 0)
            ZoneCountEnabled = false;
    }

    private void UpdateZones(IReadOnlyList<Tuple<PeopleCountingZone, long>> zoneData)
    {
        foreach (var data in zoneData)
        {
            foreach (var z in Zones)
            {
                // Children in edit mode keep their values, and incoming entries with no matching
                // child are ignored; both counts are overwritten so a later edit starts from the
                // latest count.
                if (z.Id == data.Item1.ZoneId && !z.CountEditModeEnabled)
                {
                    z.CurrentCount = data.Item2;
                    z.AssignedCount = data.Item2;
                    break;
                }
            }
        }
    }

    private void OnZoneCountResetRequested(Guid arg1, long arg2)
    {
        ZoneCountResetRequested?.Invoke(arg1, arg2);
    }
}

public class PeopleCountingPositiveZoneMetricVm : BaseViewModel
{
    private readonly ICommand _setCountCommand;
    private readonly ICommand _enableEditMode;

    public Guid Id
    {
        get => NotifyPropertyGet(() => Id);
        set => NotifyPropertySet(() => Id, value);
    }

    public string ZoneName
    {
        get => NotifyPropertyGet(() => ZoneName);
        set => NotifyPropertySet(() => ZoneName, value);
    }

    /// <summary>
    /// Every assignment recomputes IsAlarm with a strict comparison: with MaxCount 10, a count of
    /// 10 clears the alarm and 11 raises it.
    /// </summary>
    public long CurrentCount
    {
        get => NotifyPropertyGet(() => CurrentCount);
        set
        {
            NotifyPropertySet(() => CurrentCount, value);
            IsAlarm = CurrentCount > MaxCount;
        }
    }

    /// <summary>
    /// Changing MaxCount alone leaves IsAlarm as it was until CurrentCount is set again.
    /// </summary>
    public long MaxCount
    {
        get => NotifyPropertyGet(() => MaxCount);
        set => NotifyPropertySet(() => MaxCount, value);
    }

    /// <summary>
    /// Value being edited in count edit mode; OnSetCount applies it to CurrentCount.
    /// </summary>
    public long AssignedCount
    {
        get => NotifyPropertyGet(() => AssignedCount);
        set => NotifyPropertySet(() => AssignedCount, value);
    }

    /// <summary>
    /// While true, the parent's UpdateZones leaves this zone's counts untouched and RecreateZones
    /// skips rebuilding.
    /// </summary>
    public bool CountEditModeEnabled
    {
        get => NotifyPropertyGet(() => CountEditModeEnabled);
        set => NotifyPropertySet(() => CountEditModeEnabled, value);
    }

    public bool IsAlarm
    {
        get => NotifyPropertyGet(() => IsAlarm);
        set => NotifyPropertySet(() => IsAlarm, value);
    }

    public ICommand EnableEditModeCommand => _enableEditMode;

    public ICommand SetCountCommand => _setCountCommand;

    public Action<Guid, long> ZoneCountResetRequested;

    public PeopleCountingPositiveZoneMetricVm(PeopleCountingZone zone, long currentCount)
    {
        Id = zone.ZoneId;
        ZoneName = zone.ZoneName;
        // MaxCount is set before CurrentCount so the alarm check in the CurrentCount setter
        // compares against the zone's limit.
        MaxCount = zone.MaxCount;
        CurrentCount = currentCount;
        AssignedCount = CurrentCount;
        _enableEditMode = new RelayCommand(EnableEditMode);
        _setCountCommand = new RelayCommand(OnSetCount);
    }

    /// <summary>
    /// Leaves edit mode, applies the assigned count locally, which recomputes IsAlarm, and reports
    /// Id and count to the parent, which forwards them.
    /// </summary>
    private void OnSetCount(object o)
    {
        CountEditModeEnabled = false;
        CurrentCount = AssignedCount;
        ZoneCountResetRequested?.Invoke(Id, AssignedCount);
    }

    private void EnableEditMode(object o) => CountEditModeEnabled = true;
}
