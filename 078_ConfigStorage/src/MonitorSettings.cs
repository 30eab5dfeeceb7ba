/*
 * Holds a success flag and a timestamp as plain read-write properties over private fields, with no
 * checks or side effects.
 */
using System;

public class MonitorSettings
{
    private bool _succeeded;
    private DateTime _lastPushTime;

    public bool Succeeded
    {
        get
        {
            return _succeeded;
        }
        set
        {
            _succeeded = value;
        }
    }

    public DateTime LastPushTime
    {
        get
        {
            return _lastPushTime;
        }
        set
        {
            _lastPushTime = value;
        }
    }
}
