using System;

/// <summary>
/// The other half of the partial CrossCameraSearchBase: the time range the track found so far spans (startTime: the oldest
/// time reached, endTime: the latest; a step starts with both at its source's time), the handlers of found parts and of the
/// search's end, and the object the step started from.
/// </summary>
public abstract partial class CrossCameraSearchBase
{
    protected DateTime startTime;

    protected DateTime endTime;

    private Action<ExcludedObject, int> partFound;

    private SearchCompletedCallback searchCompleted;

    private ExcludedObject _sourceObject;

    /// <summary>The step's source: its request part as the track keeps it, made on first use.</summary>
    protected ExcludedObject sourceObject
    {
        get { return _sourceObject ?? (_sourceObject = CreateFrameWrapper()); }
    }
}
