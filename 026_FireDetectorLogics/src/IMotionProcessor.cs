/*
 * Disposable contract turning each frame context into detection event arguments.
 */
#region

using System;

#endregion

public interface IMotionProcessor : IDisposable
{
    bool Initialize(System.Windows.Size frameSize);
    DetectionEventArgs ProcessMotion(FrameContext context);
}
