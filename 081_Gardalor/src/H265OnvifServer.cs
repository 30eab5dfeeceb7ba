/*
 * Extends the ONVIF compatibility service so that H265 streams are offered for distribution in
 * addition to every format the base class accepts; construction passes all arguments straight to
 * the base.
 */
using Gardalor.Config;

// ReSharper disable once CheckNamespace
internal class H265OnvifServer : OnvifCompatibilityService
{
    #region Constructors and Destructors

    public H265OnvifServer(IChannelsConfigReader channelsConfigReader,
                           Gardalor.RealTimeFrameProviding.IRtChannelsProvider rtChannelsProvider,
                           RTSPServerSettings rtspServerSettings,
                           string plainOnvifPassword)
        : base(channelsConfigReader, rtChannelsProvider, rtspServerSettings, plainOnvifPassword)
    {
    }
    #endregion

    #region Public Methods and Operators

    public override bool IsVideoStreamFormatDistributionSupported(VideoStreamFormats videoStreamFormat)
    {
        // The base check runs first, and H265 is accepted even when the base would refuse it.
        return base.IsVideoStreamFormatDistributionSupported(videoStreamFormat) ||
               videoStreamFormat == VideoStreamFormats.H265;
    }
    #endregion
}
