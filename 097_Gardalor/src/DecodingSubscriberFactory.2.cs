/*
 * Builds a decoding-system subscription request for one subscriber. It copies the FPS limit from
 * the render settings and asks for decoded frames converted to the render size as Rgb32 with the
 * given rotation and scale quality.
 */
using Gardalor;
using Gardalor.DecodingSystem;

static class DecodingSubscriberFactory
{
    public static ConsumerRequest GetDecodingSystemSubscriber(DecodingSettings videoRenderParams,
        System.Guid subscriberId, FrameSize renderSize, Gardalor.Config.RotationModes rotationMode, IppScaleQuality scaleQuality,
        VideoRequiredTypes videoRequiredTypes = VideoRequiredTypes.Frame)
    {
        var window = new ConsumerRequest(subscriberId, videoRequiredTypes, 1);

        if (videoRenderParams.IsDecodingFpsLimited())
            {
                window.SubscriberParams.DecodingFpsLimitOnlyForMjpeg = true;
                // A limit with a non-positive fps keeps the flag set but leaves DecodingFps
                // unchanged.
                if (videoRenderParams.GetDecodingFps() > 0)
                    window.SubscriberParams.DecodingFps = videoRenderParams.GetDecodingFps();
            }

            window.SubscriberParams.PostDecodingParameters = new VideoConvertorParameters(renderSize.Width, renderSize.Height,
                    scaleQuality, McPixelFormats.Rgb32, rotationMode, 10);

        return window;
    }
}
