/*
 * RTSP client session that adds its own OPTIONS, DESCRIBE or SETUP request after each matching
 * base step, then reads interleaved data from the RTSP socket. Each override calls the base first
 * and sends its command only when the base returned true, so a base failure ends that step with
 * false. ReceiveAsync builds one interleaved channel for each requested media type plus a data
 * channel, and passes them all to an RtspInterleavedReader on the session's socket stream.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Diagnostic;
using Gardalor.Threads;
using System.Threading;
using Basic.Net.Http;
using Basic;
using Basic.Numbers;
using Basic.Threads;
using Basic.Utils.Network;
using Basic.Strings;
using MideDor.DevCon.Vivotek;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

public class VivotekRtspSession : RtspClientBase2
{
    /// <summary>
    /// The timeout goes to the request object, not to the base constructor, which receives the two
    /// IP-version flags in a different order from this signature.
    /// </summary>
    public VivotekRtspSession(String login, String password, RtspStreamType rtspStreamType, String hostname, Int32 port, String path, Boolean isIPv6Enabled, Int32 connectionTimeOut, Boolean isIPv4Enabled)
        : base(login, password, rtspStreamType, hostname, port, path, isIPv6Enabled, isIPv4Enabled)
    {
        RtspRequest.ConnectionTimeOut = connectionTimeOut;
    }

    protected override bool PrepareRTSPStream(string controlPath)
    {
        if (!base.PrepareRTSPStream(controlPath))
            return false;

        return RtspRequest.OptionsCommand(controlPath, false);
    }

    /// <summary>
    /// Prepares the stream source for operation.
    /// </summary>
    protected override bool SetupStream(String controlPath)
    {
        if (!base.SetupStream(controlPath))
            return false;

        return RtspRequest.SetupCommand(controlPath, false);
    }

    /// <summary>
    /// Prepares the stream source for operation.
    /// </summary>
    protected override bool DescribeStream(String controlPath)
    {
        if (!base.DescribeStream(controlPath))
            return false;

        return RtspRequest.DescribeCommand(controlPath, false);
    }

    public void ReceiveAsync(Action<byte[], bool> dataReceived1Handler, Action<byte[], bool> dataReceived2Handler, Action<byte[], bool> dataReceived3Handler, CancellationToken cancellationToken)
    {
        var transportDefs = new List<InterleavedChannel>();

        if (RtspRequest.RtspStreamType == RtspStreamType.VideoAndAudio || RtspRequest.RtspStreamType == RtspStreamType.VideoOnly)
        {
            // Channel numbers come from the remote RTP and RTCP port values. Convert.ToByte throws
            // OverflowException for any value above 255.
            var streamDefinitionVideo = new InterleavedChannel(
                Convert.ToByte(RtspRequest.RemoteVideoRtpPort),
                Convert.ToByte(RtspRequest.RemoteVideoRtcpPort),
                RtspRequest.VideoTimeOut, null, false,
                dataReceived1Handler);
            transportDefs.Add(streamDefinitionVideo);

            // Stored parameter sets longer than four bytes are pushed to the video handler as a
            // complete unit before the reader starts, so they reach it ahead of any received
            // frame.
            if ((RtspRequest as RtpPayloadSource).ParameterSets?.Length > 4)
            {
                dataReceived1Handler((RtspRequest as RtpPayloadSource).ParameterSets, true);
            }
        }

        if (RtspRequest.RtspStreamType == RtspStreamType.VideoAndAudio || RtspRequest.RtspStreamType == RtspStreamType.AudioOnly)
        {
            var streamDefinitionAudio = new InterleavedChannel(
                Convert.ToByte(RtspRequest.RemoteAudioRtpPort),
                Convert.ToByte(RtspRequest.RemoteAudioRtcpPort),
                RtspRequest.AudioTimeOut, null, false,
                dataReceived2Handler);
            transportDefs.Add(streamDefinitionAudio);
        }

        // The data channel uses channel numbers 0 and 0 with the connection timeout, and it is
        // added for every stream type.
        var streamDefinitionData = new InterleavedChannel(0, 0, RtspRequest.ConnectionTimeOut, null, false, dataReceived3Handler);
        transportDefs.Add(streamDefinitionData);

        if (transportDefs.Count > 0)
        {
            // All channels are read from the session's socket stream, and the cancellation token
            // is passed through to the reader.
            var rtpSM = new RtspInterleavedReader(RtspSocket.GetStream(), transportDefs);
            rtpSM.ReceiveAsync(cancellationToken);
        }
        else
            throw new ApplicationException("Failed to start receiving data on RTSP");
    }
}
