/*
 * Base for detectors that each pair a regex over camera alarm text with the event they raise, and
 * keep an on flag that turns itself off some time after it was switched on.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

internal abstract class AnalystEventDetector
{
    private const int ActiveStateTimeoutMs = 3000;
    private DateTime _activatedAtUtc;
    private bool _isActive;

    public abstract Regex GetDetectionPattern();
    public abstract RawEvent GetCameraBuiltInAnalystEvent();

    public bool IsActive
    {
        get
        {
            // Expiry is checked only when the flag is read: switched on at 0 ms, a read at 3001 ms
            // returns false.
            if (_isActive && DateTime.UtcNow - _activatedAtUtc > TimeSpan.FromMilliseconds(ActiveStateTimeoutMs))
            {
                _isActive = false;
            }
            return _isActive;
        }

        set
        {
            // Only an off-to-on change restamps the time, so setting true again while on does not
            // extend it.
            if (value && !_isActive)
            {
                _activatedAtUtc = DateTime.UtcNow;
            }

            _isActive = value;
        }
    }
}
