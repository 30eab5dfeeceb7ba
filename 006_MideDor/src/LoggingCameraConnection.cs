/*
 * Starts a camera session in InitializeSession with the same stream-type choice as the other
 * connection class, but builds an RtspCameraStream2. Any failure while creating the stream or
 * during its handshake is logged and reported as false instead of being thrown.
 */
using System;
using System.Net.NetworkInformation;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using MacroscopSDK;
using Gardalor;

public abstract class LoggingCameraConnection : AudioVideoFrameProvider
{
    public LoggingCameraConnection(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool InitializeSession(System.Threading.CancellationToken b)
    {
        // The initial None is always overwritten: sound on gives VideoAndAudio, otherwise
        // VideoOnly, and the motion-detection flag then adds metadata.
        NetworkStreamType g = NetworkStreamType.None;

        if (conParams.IsSoundOn)
            g = NetworkStreamType.VideoAndAudio;
        else
            g = NetworkStreamType.VideoOnly;

        if(conParams.IsCamMDEnabled)
        {
            if(g == NetworkStreamType.VideoAndAudio)
                g = NetworkStreamType.VideoaAndAudioAndMetadata;
            else
                g = NetworkStreamType.VideoAndMetadata;
        }

        try
        {
        Connection = new RtspCameraStream2(conParams.Login, conParams.Password, g, host, port, Path2, conParams.IsNarrow, UseRtcp, IsRealTimeMode, UseUdp, UseSequenceCheck, UseSecureChannel, conParams.IsIpv6Enabled);
        return Connection.RunHandshake();
        }
        catch (Exception g1)
        {
            // The exception's ToString output, stack trace included, follows the message so the
            // cause is kept even though only false is returned.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", g1.ToString()));
            return false;
        }
    }
}
