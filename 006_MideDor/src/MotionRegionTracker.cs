/*
 * Turns decoded motion regions into screen rectangles and drives two callbacks. The listener gets
 * the rectangles of every region whose Kind is 1. The clear callback fires when such regions stop
 * appearing, with _lastAlarmState carrying that state between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public class MotionRegionTracker
{
    private double _widthRatio;
    private double _heightRatio;
    private bool _lastAlarmState;
    private readonly Action<Rect[]> _blobListener;
    private readonly Action _blobClear;

    /// <summary>
    /// Coordinates are divided by the ratio. A ratio of 0 maps every coordinate to 1, so the
    /// rectangle collapses to zero size.
    /// </summary>
    private double CalculateRatioX(double x) => _widthRatio != 0 ? (x / _widthRatio) : 1;
    private double CalculateRatioY(int y) => _heightRatio != 0 ? (y / _heightRatio) : 1;

    public MotionRegionTracker(Action<Rect[]> blobListener, Action blobClear, double widthRatio, double heightRatio)
    {
        _blobListener = blobListener;
        _blobClear = blobClear;
        _widthRatio = widthRatio;
        _heightRatio = heightRatio;
        _lastAlarmState = false;
    }

    public void UpdateRegions(List<MotionRegion5> blobList)
    {
        var blobs = new List<Rect>();
        foreach (var blob in blobList)
        {
            if (blob.Kind == 1)
            {
                // Width and height are the scaled far edge minus the scaled near edge: with ratio
                // 2, X 100 and Width 50 give x 50 and width 25.
                blobs.Add(new Rect(CalculateRatioX(blob.X), CalculateRatioY(blob.Y), CalculateRatioX(blob.X + blob.Width) - CalculateRatioX(blob.X),
                    CalculateRatioY(blob.Y + blob.Height) - CalculateRatioY(blob.Y)));
            }
        }

        if (blobs.Count > 0)
        {
            _lastAlarmState = true;
            var rects = new Rect[blobs.Count];
            blobs.CopyTo(rects);
            _blobListener(rects);
        }
        else if (_lastAlarmState)
        {
            // Only the change from regions to none calls _blobClear. Later empty updates, and an
            // empty first update, call nothing.
            _lastAlarmState = false;
            _blobClear();
        }
    }
}
