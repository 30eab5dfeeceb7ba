using System;

namespace Gardalor
{
    /// <summary>
    /// A service a decoder offers beyond decoding, asked for by its type (ExtendableDecoderBase.GetExtension; the
    /// GPU H.264 decoders give their direct-view service).
    /// </summary>
    public interface IDecoderExtension
    {
    }
}

namespace Gardalor.DirectView.Base
{
    /// <summary>
    /// A decoded picture held on the video device, shown without copying it back (IDirectViewDecoderService.QueryFrame).
    /// </summary>
    public interface IDirectViewDeviceBuffer
    {
    }
}

/// <summary>
/// A decoded frame that a client shows on its display (DirectViewFrame: a picture held on the video device).
/// </summary>
internal interface IDisplayableFrame
{
}
