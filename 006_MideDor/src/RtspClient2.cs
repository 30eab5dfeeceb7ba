using System;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;

/// <summary>
/// RTSP-communication with the video camera.
/// </summary>
public class RtspClient2 : TcpRtspClient3
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logFileName">Log file name</param>
    /// <param name="addr">IP-address of video camera</param>
    /// <param name="rtspStreamType">RTSP stream type (audio and/or video)</param>
    /// <param name="domainName">Domain name</param>
    /// <param name="port">Port number</param>
    /// <param name="path">Path to stream</param>
    /// <param name="hasAccount">Is there an user account</param>
    /// <param name="isLogEnabled">Is log enabled</param>
    public RtspClient2(string logFileName, string addr, RtspStreamType rtspStreamType, string domainName, int port, string path, bool hasAccount, bool isLogEnabled)
        : base(logFileName, addr, rtspStreamType, domainName, port, path, hasAccount, isLogEnabled)
    {

        // The parser has to exist before any request is built, because every builder reads
        // StreamConfigValue.
        StreamConfigValue = new RtspMediaTrackParser();
        StreamConfigValue.PrimaryStreamType = rtspStreamType;
        StreamConfigValue.Encoding = string.Format
            (
            "rtsp://{0}:{1}{2}"
            , domainName
            , port
            , path
            );
    }

    /// <summary>
    /// Parse response from video camera after DESCRIBE command (for video stream).
    /// (Spec for URN video stream)
    /// </summary>
    /// <param name="response">Response from video camera</param>
    /// <returns>true - if response parsed normally; otherwise - false</returns>
    protected override bool ParseDescribeResponse(string response)
    {
        // The SDP body is parsed only after a 200 status, so a failed DESCRIBE never changes the
        // stored track settings.
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }

        return StreamConfigValue.ExecuteCommand(response, false);
    }

    /// <summary>
    /// Parse response from video camera after SETUP command (for video stream).
    /// (Spec for URN video stream)
    /// </summary>
    /// <param name="response">Response from video camera</param>
    /// <returns>true - if response parsed normally; otherwise - false</returns>
    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
        {
            return false;
        }

        // This stores the Session in Boundary and the video channel pair in Host and UserName.
        // StartStreaming converts those two to bytes.
        return StreamConfigValue.ExpectResponse(response, false);
    }

    /// <summary>
    /// Parse response from video camera after SETUP command (for audio stream)
    /// </summary>
    /// <param name="response">Response from video camera after SETUP command</param>
    /// <returns>true - if we successfully get parameters from response; otherwise - false</returns>
    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
        {
            return false;
        }
        // The audio channel pair goes into Realm and AuthToken. Boundary from the video SETUP is
        // left as it is.
        return StreamConfigValue.ReadResponse(response, false);
    }

    /// <summary>
    /// Starts receiving and processing streams from video camera
    /// </summary>
    /// <param name="newVideoDataCallback">Method for processing video stream</param>
    /// <param name="newAudioDataCallback">Method for processing audio stream</param>
    /// <param name="ct">Cancellation Token</param>
    public override void StartStreaming(Action<byte[], bool> newVideoDataCallback, Action<byte[], bool> newAudioDataCallback, CancellationToken ct)
    {
        var 
            frames = new System.Collections.Generic.List<PendingFrame2>(); 

		// The choice follows SecondaryStreamType, which SDP parsing sets, not the requested type.
		// So audio is read only if the SDP carried an audio payload type.
		if 
			(
				StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoAndAudio
			||	StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoOnly
			)
        {
            // The channel text is converted to bytes; for example, "0" and "1" become 0 and 1.
            // Text that is not a number, or a value above 255, makes Convert.ToByte throw.
            var 
				videoFrame = new PendingFrame2
                (
                System.Convert.ToByte(StreamConfigValue.Host)
                , System.Convert.ToByte(StreamConfigValue.UserName)
                , StreamConfigValue.PayloadTypeVideo
                , null
                , false
                , newVideoDataCallback
                );

            frames.Add(videoFrame);
        }

        if 
			(
				StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoAndAudio
			|| StreamConfigValue.SecondaryStreamType == RtspStreamType.AudioOnly
			)
        {
            var 
				audioFrame = new PendingFrame2
                (
                System.Convert.ToByte(StreamConfigValue.Realm)
                , System.Convert.ToByte(StreamConfigValue.AuthToken)
                , StreamConfigValue.PayloadTypeAudio
                , null
                , false
                , newAudioDataCallback
                );

            frames.Add(audioFrame);
        }

        if (frames.Count > 0)
        {
            // The reader uses the same stream as the RTSP requests, so it has to start only after
            // PLAY has been answered.
            var 
				reader = new InterleavedPacketReader4(Connection.GetStream(), frames);
            // This blocks until the reader returns. Cancellation goes through ct.
            reader.ReadInterleavedPackets(ct);
        }
        else
        {
            // With no track to read, this throws instead of returning quietly.
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
