/*
 * Shared base for the RTSP receivers. It opens a UDP client for each media track while building
 * that track's SETUP request, so the client ports announced to the server are the local ports the
 * clients actually bound. It also holds the receive threads and UDP clients that subclasses start
 * and that StopStreaming tears down. Each SETUP builder must run before the matching receiver
 * start in a subclass, which reuses the same client and connects it to the server port.
 */
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.Net.Sockets;
using System;

/*
 * Это базовый класс для потоков RTP-RTSP.
 * */
public abstract class RtspSessionBase4: StreamClientBase
{
    /// <summary>
    /// Receive threads are set by subclasses in StartReceiving and are null when nothing has been
    /// started or after StopStreaming.
    /// </summary>
    protected System.Threading.Thread videoThread;
    protected System.Threading.Thread audioThread;
    /// <summary>
    /// The UDP clients are created by the SETUP builders and later closed and cleared by
    /// StopStreaming.
    /// </summary>
    protected UdpClient videoUdpClient;
    protected UdpClient audioUdpClient;
    object syncRoot = new object();

    public RtspSessionBase4(
        string login,
        string password,
        NetworkStreamType streamType,
        string host,
        int port,
        string path,
        bool firstFlag,
        bool secondFlag
    ): base(login,password,streamType,host,port,path,firstFlag,secondFlag){
        videoThread=null;
        audioThread=null;
    }
    #region implemented abstract members of StreamClientBase
    public override bool StopStreaming ()
    {
        // The base result is taken first, and threads are aborted before their sockets are closed.
        // Each field is set to null so a second call skips it. Any exception is logged and makes
        // the result false; otherwise the base result is returned.
        bool result=base.StopStreaming ();
        try{
            if(videoThread!=null){
                ThreadHelper.AbortThread (videoThread);
                videoThread = null;
            }
            if(audioThread!=null){
                ThreadHelper.AbortThread (audioThread);
                audioThread=null;
            }
            if(videoUdpClient!=null){
                videoUdpClient.Close ();
                videoUdpClient=null;
            }
            if(audioUdpClient!=null){
                audioUdpClient.Close ();
                audioUdpClient=null;
            }
        }catch(Exception ex){
            Logger.LogException (ex, "");
            return false;
        }
        return result;
    }
    protected override string BuildVideoSetupRequest ()
    {
        // The client targets the host at port 10000 and binds a local port chosen by the system.
        // That port is read back as the RTP port and the next number becomes the RTCP port, e.g.
        // local 50000 gives client_port=50000-50001.
        videoUdpClient = new UdpClient (Host,10000);

        RtspMethods.VideoRtpPort=(videoUdpClient.Client.LocalEndPoint as System.Net.IPEndPoint).Port;
        RtspMethods.VideoRtcpPort=(videoUdpClient.Client.LocalEndPoint as System.Net.IPEndPoint).Port+1;
        string requestLine="SETUP rtsp://"+Host+ConfigParser.CombinePath (Path, RtspMethods.VideoControl)+" RTSP/1.0\r\n";
        // Post-increment: this request carries the current sequence number and the next request
        // gets one more, e.g. 3 here and 4 next.
        string cseqLine="CSeq: "+RtspMethods.CSeq++ +"\r\n";
        string userAgentLine="User-Agent: "+QueryStringBuilder.UserAgent+"\r\n";

        // Credentials are joined as login:password and Base64-encoded, so Basic authentication is
        // sent with every SETUP.
        string authLine="Authorization: Basic " + Base64Decoder.Encode(Login+":"+Password) + "\r\n";
        string transportLine="Transport: RTP/AVP;unicast;"+
            "client_port="+RtspMethods.VideoRtpPort+ "-"+RtspMethods.VideoRtcpPort + "\r\n\r\n";
        return requestLine + cseqLine + userAgentLine + authLine + transportLine;
    }
    protected override string BuildAudioSetupRequest ()
    {
        // Same steps as the video SETUP, using the audio control path and the audio ports.
        audioUdpClient = new UdpClient (Host,10000);

        RtspMethods.AudioRtpPort=(audioUdpClient.Client.LocalEndPoint as System.Net.IPEndPoint).Port;
        RtspMethods.AudioRtcpPort=(audioUdpClient.Client.LocalEndPoint as System.Net.IPEndPoint).Port+1;
        string requestLine="SETUP rtsp://"+Host+ConfigParser.CombinePath (Path, RtspMethods.AudioControl)+" RTSP/1.0\r\n";
        string cseqLine="CSeq: "+RtspMethods.CSeq++ +"\r\n";
        string userAgentLine="User-Agent: "+QueryStringBuilder.UserAgent+"\r\n";

        string authLine="Authorization: Basic " + Base64Decoder.Encode(Login+":"+Password) + "\r\n";
        string transportLine="Transport: RTP/AVP;unicast;"+
            "client_port="+RtspMethods.AudioRtpPort+ "-"+RtspMethods.AudioRtcpPort + "\r\n\r\n";
        return requestLine + cseqLine + userAgentLine + authLine + transportLine;
    }
    #endregion
}
