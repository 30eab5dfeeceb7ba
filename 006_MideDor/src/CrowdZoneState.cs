/*
 * Holds one crowd zone's fixed settings (capacity, an optional lower and upper count bound, a
 * counter flag and the region polygon) together with a mutable alarm flag. Callers use
 * IsStateEqualTo and SetState to find changes of that flag, and test counts against the bounds. A
 * disabled bound never matches any count.
 */
using System.Collections.Generic;
using System.Drawing;

internal class CrowdZoneState
{
    private bool _isAlarmOn;
    private readonly int _capacity;
    private readonly bool _isCounterEnabled;
    private readonly List<PointF> _regionPoints;
    private readonly bool _isLowerBoundEnabled;
    private readonly int _lowerBound;
    private readonly bool _isUpperBoundEnabled;
    private readonly int _upperBound;

    public CrowdZoneState(
            int capacity,
            bool isLowerBoundEnabled,
            int lowerBound,
            bool isUpperBoundEnabled,
            int upperBound,
            bool isCounterEnabled,
            List<PointF> regionPoints)
    {
        _capacity = capacity;
        _regionPoints = regionPoints;
        _isLowerBoundEnabled = isLowerBoundEnabled;
        _lowerBound = lowerBound;
        _isUpperBoundEnabled = isUpperBoundEnabled;
        _upperBound = upperBound;
        _isCounterEnabled = isCounterEnabled;
    }

    public int Capacity => _capacity;

    /// <summary>
    /// One less than Capacity, so a capacity of 10 gives 9.
    /// </summary>
    public int CapacityLimit => Capacity - 1;

    public bool IsCounterEnabled => _isCounterEnabled;

    public List<PointF> RegionPoints => _regionPoints;

    private bool IsLowerBoundEnabled => _isLowerBoundEnabled;

    private int LowerBound => _lowerBound;

    private bool IsUpperBoundEnabled => _isUpperBoundEnabled;

    private int UpperBound => _upperBound;

    public bool IsStateEqualTo(bool state)
    {
        return _isAlarmOn == state;
    }

    public void SetState(bool state)
    {
        _isAlarmOn = state;
    }

    public bool IsAboveLowerBound(int count)
    {
        if (!IsLowerBoundEnabled)
        {
            // A disabled bound answers false for any count.
            return false;
        }

        // Strict comparison: with LowerBound 5, a count of 5 gives false and 6 gives true.
        bool isAbove = count > LowerBound;

        return isAbove;
    }

    public bool IsBelowUpperBound(int count)
    {
        if (!IsUpperBoundEnabled)
        {
            return false;
        }

        bool isBelow = count < UpperBound;

        return isBelow;
    }
}
