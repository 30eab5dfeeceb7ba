/*
 * Supplies MPEG-4 stream info whose format check returns true without reading the media path, so
 * any path passes, including empty or null; both RTSP connection classes use it for MPEG-4.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtsp.RequestProcessing;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding.RtspRtp;

using Gardalor.IpDevices.Transport;
using RtspStreamInfoBase = Mpeg4FormatHandler;

//////////////////////////////////////////////////
/// <summary>
/// Класс, содержащий значения по умолчанию для RTSP
/// </summary>
internal class AcceptAllStreamInfo : RtspStreamInfoBase
{
    #region public func
    public override bool TryParseVideoFormat(string mediaPath)
    {
        return true;
    }

    #endregion public func
} // class AcceptAllStreamInfo : RtspStreamInfoBase
