/*
 * Receives the RTP video and/or audio of an RTSP session over UDP. It installs an RtspSdpParser2
 * as the session's parser so that configuration bytes taken from the session description can reach
 * the video handler before any packet does. The constructor creates and fills the parser. The
 * Validate overrides run the base check and then let the parser read each track. StartReceiving
 * builds one RtpChannel3 per requested media, points the UDP clients opened by the SETUP builders
 * in RtspSessionBase4 at the server ports held in RtspMethods, starts a UdpFrameReceiver thread
 * for each, and waits for them.
 */
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Threading;

/*
 * Это класс для RTP-RTSP. Базируется на RtspSessionBase4.
 * */
public class RtspConfigStreamReceiver: RtspSessionBase4
{
    public RtspConfigStreamReceiver(
        string login,
        string password,
        NetworkStreamType streamType,
        string host,
        int port,
        string path,
        bool firstFlag,
        bool parserOption,
        bool secondFlag
    ): base(login,password,streamType,host,port,path,firstFlag,secondFlag){
        // Assigned after the base constructor has run, so RtspMethods is the RtspSdpParser2 that
        // the casts in StartReceiving expect; the credentials, option and requested stream type
        // are copied in so parsing follows the session's settings.
        RtspMethods = new RtspSdpParser2 ();

        RtspMethods.Login = login;
        RtspMethods.Password = password;
        RtspMethods.Option = parserOption;
        RtspMethods.RequestedStreamType=streamType;
    }
    #region implemented abstract members of RtspSessionBase4
    protected override bool ValidateVideoTrack (string response)
    {
        // The base check runs first and a failure returns false at once; only then does the parser
        // read the video track, with false as its second argument, and its result becomes the
        // answer.
        if (!base.ValidateVideoTrack(response))
        {
            return false;
        }
        return RtspMethods.ParseVideoTrack(response,false);
    }
    protected override bool ValidateAudioTrack (string response)
    {
        // Same pattern as the video check, applied to the audio track.
        if (!base.ValidateAudioTrack (response))
        {
            return false;
        }
        return RtspMethods.ParseAudioTrack(response,false);
    }
    protected override bool ValidateDataTrack (string response)
    {
        // Same pattern again, for the data track.
        if (!base.ValidateDataTrack (response))
        {
            return false;
        }
        return RtspMethods.ParseDataTrack(response,false);
    }

    public override void StartReceiving (Action<byte[],bool> videoHandler, Action<byte[],bool> audioHandler, Action<byte[],bool> dataHandler, Action<byte[]> rawHandler)
    {
        List<RtpChannel3> channels = new List<RtpChannel3> ();
        // Channels are added video first, then audio, so for VideoAndAudio index 0 is video and
        // index 1 is audio, which the thread starts below rely on.
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio||RtspMethods.StreamType == NetworkStreamType.VideoOnly)
        {
            RtpChannel3 videoChannel = new RtpChannel3 (0, 1, RtspMethods.VideoPayloadType, null,false,videoHandler,rawHandler);
            channels.Add (videoChannel);

            // Configuration bytes reach the video handler before any receive thread starts, and
            // only when longer than 4 bytes: a null or 4-byte array is skipped, while a 20-byte
            // one is passed with the second argument true.
            if(((RtspSdpParser2)RtspMethods).ConfigBytes != null&&((RtspSdpParser2)RtspMethods).ConfigBytes.Length>4)
                videoHandler.Invoke (((RtspSdpParser2)RtspMethods).ConfigBytes,true);
        }
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio||RtspMethods.StreamType == NetworkStreamType.AudioOnly)
        {
            RtpChannel3 audioChannel = new RtpChannel3 (0, 1, RtspMethods.AudioPayloadType, null,false,audioHandler,rawHandler);
            channels.Add (audioChannel);
        }
        // An empty list means the stream type is none of the three handled values, so receiving
        // fails with an exception.
        switch(channels.Count) {
            case 0:
                throw new System.ApplicationException ("Не удалось запустить прием данных по RTSP");
            default:
                // Join blocks the caller until the receive threads end, for example after
                // StopStreaming aborts them.
                if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio) {
                    videoThread = StartVideoReceiver(channels[0]);
                    audioThread = StartAudioReceiver(channels[1]);
                    videoThread.Join ();
                    audioThread.Join ();
                    return;
                }
                if (RtspMethods.StreamType == NetworkStreamType.VideoOnly) {
                    videoThread = StartVideoReceiver(channels[0]);
                    videoThread.Join ();
                    return;
                }
                if (RtspMethods.StreamType == NetworkStreamType.AudioOnly) {
                    audioThread = StartAudioReceiver(channels[0]);
                    audioThread.Join ();
                    return;
                }
                break;
        }
    }
    #endregion
    /// <summary>
    /// Sets a 15-second receive timeout on the audio UDP client created during SETUP. It then
    /// connects that client to the server's audio port, so the socket exchanges datagrams only with
    /// that endpoint. Finally it returns the thread started by the UdpFrameReceiver.
    /// </summary>
    private System.Threading.Thread StartAudioReceiver (object state)
    {
        RtpChannel3 channel = (RtpChannel3)state;
        audioUdpClient.Client.ReceiveTimeout = 15000;
        audioUdpClient.Connect (Host,RtspMethods.AudioServerPort);
        UdpFrameReceiver receiver = new UdpFrameReceiver (audioUdpClient, channel);
        return receiver.StartReceiveThread ();
    }
    /// <summary>
    /// Video counterpart of the audio start, using the video UDP client and the server's video
    /// port.
    /// </summary>
    private System.Threading.Thread StartVideoReceiver (object state)
    {
        RtpChannel3 channel = (RtpChannel3)state;
        videoUdpClient.Client.ReceiveTimeout = 15000;
        videoUdpClient.Connect (Host,RtspMethods.VideoServerPort);
        UdpFrameReceiver receiver = new UdpFrameReceiver (videoUdpClient, channel);
        return receiver.StartReceiveThread ();
    }
}
