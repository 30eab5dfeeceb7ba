/*
 * Extends the base RTSP client for an ONVIF audio backchannel. DESCRIBE, PLAY and TEARDOWN
 * requests get a Require header inserted just before the blank line that ends their headers. SETUP
 * is built here from the audio URL with its own interleaved channel pair and carries no Require
 * header. Stream info comes from SdpMediaStreamInfo, which accepts every track.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Basic.Protocols.RtspRtp.Rtsp;

internal class OnvifBackchannelRtspClient : RtspClientBase3
{
    private const string BackchannelRequireString = "Require: www.onvif.org/ver20/backchannel";

    public OnvifBackchannelRtspClient(ArchiveRequest request, ITcpClientFactory clientFactory)
        : base(request, clientFactory)
    {
    }

    protected override RtspStreamInfoBase CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        return new SdpMediaStreamInfo();
    }

    protected override string GetDescribeCommand()
    {
        string command = base.GetDescribeCommand();
        command = AddRequireBackChannel(command, BackchannelRequireString);

        return command;
    }

    protected override string GetSetupCommandWithoutScheme()
    {
        // Arguments are evaluated left to right, so with Channel at 0 the transport reads
        // interleaved=0-1 and Channel ends at 2; CSeq is advanced by one.
        string command = string.Format(
            "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={3}-{4}\r\n",
            RtspMethods.AudioUrl, RtspMethods.CSeq++, RtspMethods.UserAgent, RtspMethods.Channel++, RtspMethods.Channel++);

        // Authentication lines go after the transport header and before the final CRLF that closes
        // the request.
        if (_authenticationType != AuthenticationType.None)
        {
            string digestResponce = base.GetAuthenticationCommand("SETUP");
            command += digestResponce;
        }

        command += "\r\n";
        
        return command;
    }

    protected override string BuildPlayRequest()
    {
        string command = base.BuildPlayRequest();
        command = AddRequireBackChannel(command, BackchannelRequireString);

        return command;
    }

    protected override string BuildTeardownRequest()
    {
        string command = base.BuildTeardownRequest();
        command = AddRequireBackChannel(command, BackchannelRequireString);
        
        return command;
    }

    /// <summary>
    /// Inserts the header at the first empty line. If either string is null, or the empty line is
    /// missing or starts at position 0, the command comes back unchanged.
    /// </summary>
    private static string AddRequireBackChannel(string command, string require)
    {
        if (command != null && require != null)
        {
            int index = command.IndexOf("\r\n\r\n", StringComparison.InvariantCulture);

            if (index > 0)
            {
                command = command.Insert(index, "\r\n" + require);
            }
        }

        return command;
    }
}
