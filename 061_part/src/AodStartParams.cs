/*
 * Per-zone detector configuration passed to SetStartParams on the first frame, with the alarm and
 * warning times in whole seconds.
 */
using AbandonedObjectDetection;
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct AodStartParams {
    public int FrameWidth;
    public int FrameHeight;
    public ObjectSizeKoef MinObjectSize;
    public ObjectSizeKoef MaxObjectSize;
    public double Margin;
    public int Mode;
    public SceneType Scene;
    public int ZoneMode;
    public int WarningSeconds;
    public int AlarmSeconds;
}
