/*
 * Event data carrying two integers, RegionX and RegionY, set once in the constructor.
 */
using System;



public class MotionEventArgs : EventArgs
{
    private readonly int _left;
    private readonly int _top;


    public MotionEventArgs(int left, int top)
    {
        _left = left;
        _top = top;
    }


    public int RegionX
    {
        get { return _left; }
    }

    public int RegionY
    {
        get { return _top; }
    }
}
