/*
 * Opens an RTSP stream the same way as the primary provider. It queries the RTSP port, builds the
 * /avN_M path and opens the stream while holding a per-device keyed lock.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

public class RtspStreamProviderSecondary : RtspFrameProvider
{
    private string lockKey;

    public RtspStreamProviderSecondary(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        // The key is built from ipAddress and port before port is replaced. Concurrent opens on
        // one device then wait on the same lock.
        lockKey = string.Format("{0}:{1}", ipAddress, port);
        using (new HashLock<string>(lockKey))
        {
            port = BewardRtspHelper.GetRtspPort(credentials, conParams.Address);
            auxiliaryText = BewardRtspHelper.BuildStreamPath(subParams.StreamType, conParams.IsMultiChannelServer, conParams.ChannelNum);
            return base.OpenStream(cancellationToken);
        }
    }
}
