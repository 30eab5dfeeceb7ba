/*
 * Zone activity levels, cast from event values in Build; only Active opens or extends ranges.
 */
using System;

namespace ActivityMonitoring.Common
{
    [Serializable]
    [GardalorSerializable]
    public enum Activity
    {
        Active = 0,
        LowActive = 1,
        Inactive = 2,
    }
}
