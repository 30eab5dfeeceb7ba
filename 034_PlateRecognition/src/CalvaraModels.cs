/*
 * Holds data for frame analysis: an integer rectangle laid out sequentially for interop, and a
 * snapshot of one frame's pixels with the motion regions found in it. The snapshot copies the
 * pixel buffer, so later writes to the caller's array don't reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using System.Windows;

/// <summary>
/// Sequential layout keeps the fields in declared order, X, Y, Width, Height, for marshalling.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class IntRect
{
    public int X;
    public int Y;
    public int Width;
    public int Height;
    public IntRect()
    {
        X=0;
        Y=0;
        Width=0;
        Height=0;
    }
    public IntRect(int x,int y,int width,int height)
    {
        X=x;
        Y=y;
        Width=width;
        Height=height;
    }
}
public class MotionSnapshot
{
    public DateTime Timestamp;
    public int FrameWidth;
    public int FrameHeight;
    public int Channels;
    public byte[] ImageData;
    public List<Rect> MotionRegions;
    public MotionSnapshot(DateTime timestamp, int frameWidth, int frameHeight, int channels, byte[] imageData, MotionMap motionMap)
    {
        byte[] copy=new byte[imageData.Length];
        Buffer.BlockCopy(imageData, 0, copy, 0, imageData.Length);
        Timestamp=timestamp;
        FrameWidth=frameWidth;
        FrameHeight=frameHeight;
        Channels=channels;
        // MotionRegions stays null when no motion map is given, not an empty list.
        ImageData=copy; if(motionMap!=null)
        {
            MotionRegions=new List<Rect>(motionMap.motionObjects.Count);foreach(MotionObject motionObject in motionMap.motionObjects)
            {
                MotionRegions.Add(motionObject.GetRelativeResponse());
            }
        }
    }
}
