using System;
using System.Collections.Generic;

/// <summary>
/// Правило, по которому пачка собранных элементов считается полной. Used by 085
/// QueueSensorWriter.cs (LargeBatchPolicy overrides IsBatchFull).
/// </summary>
internal abstract class BatchPolicy
{
    /// <summary>
    /// True, когда пачка <paramref name="a"/> полна и её пора отдать на запись.
    /// </summary>
    protected abstract bool IsBatchFull(IEnumerable<IntPtr> a);
}
