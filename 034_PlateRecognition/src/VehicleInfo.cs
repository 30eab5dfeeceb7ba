/*
 * Carries frame-analysis data. NativeBox is a sequential-layout rectangle of four ints for native
 * interop. FrameData snapshots one frame with its own copy of the pixels plus the rectangles of
 * the motion objects in a MotionMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.Analysis;

[StructLayout(LayoutKind.Sequential)]
public class NativeBox
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    public NativeBox()
    {
        Left = 0;
        Top = 0;
        Right = 0;
        Bottom = 0;
    }

    public NativeBox(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
}

public class FrameData
{
    public DateTime Timestamp;
    public int Width;
    public int Height;
    public int Channels;
    public byte[] Pixels;
    public List<Rect> MotionRects;

    /// <summary>
    /// The pixels are copied, so later reuse of the caller's buffer does not change this frame. A
    /// null pixels array throws. MotionRects stays null when motionMap is null, so readers must
    /// check it.
    /// </summary>
    public FrameData(DateTime timestamp, int width, int height, int channels, byte[] pixels, MotionMap motionMap)
    {
        var copy = new byte[pixels.Length];
        Buffer.BlockCopy(pixels, 0, copy, 0, pixels.Length);
        Timestamp = timestamp;
        Width = width;
        Height = height;
        Channels = channels;
        Pixels = copy;
        if (motionMap != null)
        {
            MotionRects = new List<Rect>(motionMap.motionObjects.Count);
            foreach (MotionObject motionObject in motionMap.motionObjects)
            {
                MotionRects.Add(motionObject.GetRelativeResponse());
            }
        }
    }
}
