/*
 * Opens the camera connection for a stream base class. Connect turns the sound and IsCamMDEnabled
 * flags into a network stream type, builds an RtspSource4 session from the connection parameters
 * and inherited transport settings, and starts it. Any exception during construction or start is
 * logged and reported as a failed connection.
 */
using System;
using System.Threading;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

using Gardalor.RealTimeFrameProviding;

public abstract class CameraConnectionBase : SoundCameraStreamBase
{
    public CameraConnectionBase(ConnectionParameters conParams,
                          SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken ct)
    {
        NetworkStreamType nstType = NetworkStreamType.None;

        if (conParams.IsSoundOn)
        {
            nstType = NetworkStreamType.VideoAndAudio;
        }
        else
        {
            nstType = NetworkStreamType.VideoOnly;
        }

        // Metadata is layered on top of the audio choice, so the four flag combinations give four
        // distinct stream types.
        if (conParams.IsCamMDEnabled)
        {
            if (nstType == NetworkStreamType.VideoAndAudio)
            {
                nstType = NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                nstType = NetworkStreamType.VideoAndMetadata;
            }
        }

        try
        {
            Session = new RtspSource4(conParams.Login, conParams.Password, nstType
                             , host, port, Path2, conParams.IsNarrow
                             , EnableFrameDecoding
                             , UseTcp
                             , EnableKeepAlive
                             , EnableRetransmission
                             , EnableDiscovery
                           , conParams.IsIpv6Enabled
                           );
            return Session.StartSession();
        }
        catch (Exception e)
        {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            // Callers see only false; the exception text goes to the log.
            return false;
        }
    }

}
