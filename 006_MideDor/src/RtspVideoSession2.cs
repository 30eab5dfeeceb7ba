/*
 * Receives RTSP media with an SdpDescriptionParser2 as the session description. The constructor
 * copies the connection options into the parser. StartReceiving is called after negotiation has
 * set NegotiatedStreamType. It registers an RtpSendRequest for each negotiated media, forwards any
 * decoded config bytes to the video callback, and runs an RtspInterleavedReader8 on the TCP
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Timer = System.Threading.Timer;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public class RtspVideoSession2 : RtspParameterSetSession
{
    public RtspVideoSession2(string location, string accept, RtspStreamType streamType, string host, int port, string path, bool baseOption1, bool useAuthentication, bool isPlaying, bool allowTcpInterleaving, bool trackIdSeparator, bool hasAudioConfig, bool baseOption2)
        : base(location, accept, streamType, host, port, path, baseOption1, useAuthentication, isPlaying, allowTcpInterleaving, trackIdSeparator, hasAudioConfig, baseOption2)
    {
        SessionInfo = new SdpDescriptionParser2();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = location;
        SessionInfo.Accept = accept;
        SessionInfo.UseAuthentication = useAuthentication;
        SessionInfo.HasAudioConfig = hasAudioConfig;
        SessionInfo.AllowTcpInterleaving = allowTcpInterleaving;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.IsPlaying = isPlaying;
        SessionInfo.TrackIdSeparator = trackIdSeparator;
        // The host, the port and the base class's RequestPath form the initial ContentBase; a
        // Content-Base header in the SDP overrides it later.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    public override void StartReceiving(Action<byte[], bool> VideoCallback, Action<byte[], bool> AudioCallback, Action<byte[]> RequestCallback, CancellationToken aToken)
    {
        //список каналов
        var arr = new List<RtpSendRequest>();

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            var VideoRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, null, false, VideoCallback, RequestCallback);

            arr.Add(VideoRtpPacketReorderer);

            // ConfigBytes stays null unless ParseSdp decoded a config attribute, and a decoded
            // array is at least 29 bytes long. So whenever it exists, it is forwarded, flagged
            // true, before the reader starts.
            if ((SessionInfo as SdpDescriptionParser2).ConfigBytes != null && (SessionInfo as SdpDescriptionParser2).ConfigBytes.Length > 4)
            {
                VideoCallback((SessionInfo as SdpDescriptionParser2).ConfigBytes, true);
            }
        }

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio uses the transport channel pair, not the RtpChannel and RtcpChannel pair used
            // for video.
            var AudioRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, AudioCallback, RequestCallback);

            arr.Add(AudioRtpPacketReorderer);
        }

        if (arr.Count > 0)
        {

            // The reader runs with the list built above. If neither media was negotiated, the list
            // is empty and the else branch throws.
            var initsys = new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), arr, SessionInfo);
            initsys.Run(aToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
