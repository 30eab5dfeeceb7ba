/*
 * Receives camera video through a UdpRtspReceiver and hands each video buffer to FrameDispatcher3
 * with the stream id and a shared frame counter. Connect builds the session type from the sound
 * and motion-detection flags, logs and returns false if creating or starting the receiver throws,
 * and otherwise returns Start's result. SubscribeHandlers wires the receiver's callbacks to the
 * virtual On* methods; only the video handler does anything here.
 */
using System;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.GallaDor.Basic.RTP;
using System.Web;

public abstract class RtpVideoProvider : CameraStreamProviderBase
{
    protected UdpRtspReceiver Client = null;
    protected bool IsKeepAliveEnabled = true;

    public RtpVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    protected override bool Connect()
    {
        // Sound adds audio and motion detection adds metadata, for example giving
        // VideoaAndAudioAndMetadata when both flags are on.
        Core.NetworkStreamType nstSessionType = Core.NetworkStreamType.None;
        if (conParams.IsSoundOn)
        {
            nstSessionType = Core.NetworkStreamType.VideoAndAudio;
        }
        else
        {
            nstSessionType = Core.NetworkStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled)
        {
            if (nstSessionType == Core.NetworkStreamType.VideoAndAudio)
            {
                nstSessionType = Core.NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                nstSessionType = Core.NetworkStreamType.VideoAndMetadata;
            }
        }

        base.Connect();

        try
        {
            // This receiver takes fewer options than the RTP audio clients: credentials, session
            // type, address, narrow, keep-alive and IPv6.
            Client =
                new UdpRtspReceiver(
                conParams.Login, conParams.Password,
                nstSessionType,
                Host, 
                Port, 
                Path,
                conParams.IsNarrow,
                IsKeepAliveEnabled,
                conParams.IsIpv6Enabled
            );

            return Client.Start();
        }
        catch (Exception excep)
        {
            // An exception from the constructor or Start is logged with its full text and turned
            // into a false result.
            Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", excep.ToString()));
            return false;
        }
    }
    protected override void Disconnect()
    {
        try
        {
            if (Client != null) 
            {
                Client.Stop(); 
                Client = null; 
            }                
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void SubscribeHandlers()
    {
        Client.SetHandlers(
        new Action<byte[], bool>(OnVideoFrame),
        new Action<byte[], bool>(OnAudioFrame),
        new Action<byte[], bool>(OnMetadataFrame),
        new Action<byte[]>(OnControlFrame));
    }
    protected virtual void OnVideoFrame(byte[] b, bool c)
    {
        // Only null is filtered, so an empty buffer still reaches the dispatcher.
        if (b == null) { return; }

        // The bool argument is passed through, and FrameIndex goes by reference so the dispatcher
        // can advance the counter shared across calls.
        FrameDispatcher3.Dispatch(b, 0, b.Length, c, StreamId, ref FrameIndex);
        
    }
    protected virtual void OnAudioFrame(byte[] b, bool c)
    {
    }
    protected virtual void OnMetadataFrame(byte[] b, bool c)
    {
    }
    protected virtual void OnControlFrame(byte[] b)
    {
    }        
}
