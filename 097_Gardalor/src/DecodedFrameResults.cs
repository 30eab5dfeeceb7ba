using System;
using Gardalor;

/// <summary>
/// A decoded frame as a client of the decoding server reads it back from shared memory (ReferencedFrame2).
/// </summary>
internal interface IDecodedFrameResult : IDecodedFrame
{
}

/// <summary>
/// A decoded frame that can be shown or copied (ReferencedFrame2, DirectViewFrame, DirectViewFrameReference).
/// </summary>
internal interface IFrameSnapshot
{
}

/// <summary>
/// Where a client shows a decoded frame: its pixels, size, row length and format, or its picture on the video device,
/// valid only during the call.
/// </summary>
internal interface IFrameDisplay
{
    bool DisplayBytes(DateTime timeStamp, int width, int height, int stride, McPixelFormats pixelFormat, IntPtr pixels);

    /// <summary>
    /// Shows a picture held on the video device (a direct-view frame's buffer).
    /// </summary>
    bool DisplayTexture(DateTime timeStamp, Gardalor.DirectView.Base.IDirectViewDeviceBuffer buffer);
}

/// <summary>
/// How a copy of a decoded frame is made (cut, scaled, converted); null where it cannot be made of this frame.
/// </summary>
internal interface CloneOptions
{
    IFrameSnapshot TryTransformFrame(ReferencedFrame2 frame);
}
