namespace Gardalor.Analysis.CrossCameraTracking
{
    /// <summary>
    /// Where to look for the frame a cross-camera tracking starts from, relative to the time asked
    /// for. The clients and the server name the same three directions in three ways: earlier frames
    /// (ToPrevFrame, Backward, Left), later frames (ToNextFrame, Forward, Right) and both sides of the
    /// exact time (FromExactTime, Both).
    /// </summary>
    public enum CrossCameraTrackingStartSearchDirection
    {
        FromExactTime = 0,
        ToPrevFrame = 1,
        ToNextFrame = 2,

        Both = FromExactTime,
        Backward = ToPrevFrame,
        Forward = ToNextFrame,
        Left = ToPrevFrame,
        Right = ToNextFrame
    }
}
