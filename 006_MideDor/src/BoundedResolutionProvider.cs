/*
 * Keeps the base uplink's behaviour but, after base construction, replaces its _audioBuffer with
 * an AudioBuffer(750, 1000).
 */
using Gardalor.RealTimeFrameProviding;

internal class BoundedResolutionProvider : UdpAudioUplink
{
    #region constructor
    public BoundedResolutionProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _audioBuffer = new AudioBuffer(750, 1000);
    }
    #endregion
}
