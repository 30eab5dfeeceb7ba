/*
 * Tracks the number of active transfers and the running size of the transfers under a lock.
 * BeginTransfer and EndTransfer must be called in pairs with the same DriveConfig so that both
 * totals return to their earlier values. IsLoadHigherThan compares two of the partial class's own
 * members against another state's count and rounded size.
 */
using Gardalor.DataService.Interfaces.Archive;
using Gardalor.DataService.Interfaces.Monitoring;
using Gardalor.Diagnostic;
using Gardalor.Diagnostic.Unity;
using Gardalor.Diagnostic.Unity.Services;

internal partial class InFlightTransfers : ArchiveState
{
    private readonly object _syncRoot = new object();
    private int _activeCount;
    private double _totalMegabytes;


    public int _82PLgSwMAHJso1rS5zVw0mnedEc()
    {
        lock (_syncRoot)
        {
            return _activeCount;
        }
    }

    public int GetTotalMegabytesRounded()
    {
        lock (_syncRoot)
        {
            // The int cast truncates toward zero, so 2.9 is reported as 2.
            return (int) _totalMegabytes;
        }
    }

    public bool IsLoadHigherThan(ArchiveState other)
    {
        // Returns true when either comparison holds. The other state's values are read through its
        // locked accessors.
        return _IlCj3ant79eMMkzUx5CORTe272C > other._82PLgSwMAHJso1rS5zVw0mnedEc() || _Baw253sSCs1FYcp0baBdcvSDGEK > other.GetTotalMegabytesRounded();
    }

    public void BeginTransfer(DriveConfig driveConfig)
    {
        lock (_syncRoot)
        {
            _activeCount++;
            // The DriveConfig value is divided by 1024 twice, so 1048576 adds 1.0.
            _totalMegabytes +=
                driveConfig._x0Pcs0bYEfMNnJoODpSfSvAECDmb() / 1024d / 1024d;
        }
    }

    public void EndTransfer(DriveConfig driveConfig)
    {
        lock (_syncRoot)
        {
            _activeCount--;
            // The same value is subtracted, so a DriveConfig whose value changed between begin and
            // end leaves a remainder in the total.
            _totalMegabytes -=
                driveConfig._x0Pcs0bYEfMNnJoODpSfSvAECDmb() / 1024d / 1024d;
        }
    }
}
