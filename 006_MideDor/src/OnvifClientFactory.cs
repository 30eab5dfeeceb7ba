/*
 * Picks the ONVIF client implementation from the stream format of the selected sub-stream: H265
 * gets OnvifProfileConfigurator, and every other format gets OnvifStreamProvider.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

internal static class OnvifClientSelector
{
    public static OnvifClient CreateOnvifClient(ConnectionParameters conParams,
        SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
    {
        // This uses the same index rule as CurrentStreamParameters, so an alternative stream needs
        // at least two entries.
        var subParam = isAlternativeStream ? subParams[1] : subParams[0];
        var streamFormat = subParam.StreamFormat;
        if (streamFormat == VideoStreamFormats.H265)
        {
            Logger.LogDebug("Selected video format is H265, connection via Onvif Profile T");
            return new OnvifProfileConfigurator(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort);
        }

        return new OnvifStreamProvider(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort);
    }
}
