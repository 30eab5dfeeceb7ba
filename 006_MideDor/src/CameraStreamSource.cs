/*
 * Supplies the base D-Link frame provider with the camera's videoin/network configuration text,
 * then turns that text into the media path for the chosen format and stream type.
 */
using Gardalor.RealTimeFrameProviding;

internal class CameraStreamSource : DLinkFrameProvider
{
    public CameraStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        return CameraConfigHelper.FetchVideoConfig(
            base.Credentials, base.ConParams.Address);
    }
    protected override string BuildStreamUrl(string config)
    {
        return CameraConfigHelper.ParseMediaPath(config, 
            base.subParams.StreamFormat, base.subParams.StreamType);
    }
}
