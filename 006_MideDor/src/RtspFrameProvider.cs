/*
 * RTSP frame provider that delegates port and media-path lookup to an RtspSettingsReader built
 * from the same parameters. In fast-connect mode it gives PlayerRegistry the TcpHttp protocol
 * order; otherwise it gives UdpTcp. Before the base connection step runs, it calls Resolve so that
 * GetRtspPort and GetMediaPath return resolved values. The stream type is always unicast single.
 */
using System.Threading;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspFrameProvider : CameraStreamBase
    {
        private readonly RtspSettingsReader _settingsReader;

        public RtspFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _settingsReader = new RtspSettingsReader(conParams, subParams);

            PlayerRegistry._2URzAD5HJ2pzy888XmpApLbTh1p(_settingsReader.FastConnect
                ? RtspProtocolConnectionOrder.TcpHttp
                : RtspProtocolConnectionOrder.UdpTcp);

            PlayerRegistry._IgISxSsUVdxd2wZNdArDBRSBOmdA(true);
        }

        protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken b)
        {
            _settingsReader.Resolve();
            return base._bMA9q4AD4EFFO8mWngcgmtXeBRD(b);
        }

        protected override string GetMediaPath()
        {
            return _settingsReader.GetMediaPath();
        }

        protected override int GetRtspPort()
        {
            return _settingsReader.GetRtspPort();
        }

        protected override NetworkStreamType GetStreamType()
        {
            return NetworkStreamType.UnicastSingle;
        }
    }
