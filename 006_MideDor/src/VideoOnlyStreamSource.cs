/*
 * Receives a camera's video over an RtspStreamReceiver2 and forwards each video payload to
 * FrameDispatcher3. Connect builds the receiver from the connection parameters and MainOption, and
 * turns any exception into a logged false result. StartStreaming then needs that receiver to
 * attach the callbacks. The audio, metadata and service callbacks do nothing here, so only video
 * leaves this class, even when the requested stream type includes audio or metadata.
 */
using System;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using Gardalor.Frames.Video;

/// <summary>
/// Класс полностью отвечает за получение видеопотока с камеры.
/// </summary>
public abstract class VideoOnlyStreamSource : FrameProviderBase
{
    protected RtspStreamReceiver2 receiver;

    /// <summary>
    /// Starts true and is the only option flag passed to the receiver.
    /// </summary>
    protected bool MainOption = true;

    public VideoOnlyStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        // The stream type is chosen from the sound and motion-detection settings, as in the other
        // sources, though only the video callback acts on data.
        NetworkStreamType nstType = NetworkStreamType.None;
        if (conParams.IsSoundOn)
            nstType = NetworkStreamType.VideoAndAudio;
        else
            nstType = NetworkStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if (nstType == NetworkStreamType.VideoAndAudio)
                nstType = NetworkStreamType.VideoaAndAudioAndMetadata;
            else
                nstType = NetworkStreamType.VideoAndMetadata;
        }
        base.Connect();
        try
        {
            receiver = new RtspStreamReceiver2(
                conParams.Login, 
                conParams.Password,
                nstType, 
                Host, 
                Port,
                Path,
                conParams.IsNarrow,
                MainOption,
                conParams.IsIpv6Enabled);
            return receiver.Connect();
        }
        catch (Exception e)
        {
            // Any exception from building or connecting the receiver is logged with its full text
            // and reported as a failed connect.
            Logger.Write(
                string.Format("Неудачное установление соединения с камерой.\n{0}",
                e.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (receiver != null)
            {
                receiver.StopStreaming();
                receiver = null;
            }
        }
        catch (Exception)
        {
            // On failure the receiver reference is kept and the exception is rethrown unchanged.
            throw;
        }
    }

    protected override void StartStreaming()
    {
        // Requires the receiver from a successful Connect.
        receiver.StartReceiving(
            new Action<byte[], bool>(OnVideoData),
            new Action<byte[], bool>(OnAudioData),
            new Action<byte[], bool>(OnMetadata), 
            new Action<byte[]>(OnServiceData));
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // Null payloads are skipped; FrameIndex is passed by reference, so any change the
        // dispatcher makes to it persists for the next call.
        if (b != null)
            FrameDispatcher3.Dispatch(
                b, 0, b.Length, c, 
                StreamId, 
                ref FrameIndex);
    }

    protected virtual void OnAudioData(byte[] b, bool c)
    {
        // audio stream
    }

    protected virtual void OnMetadata(byte[] b, bool c)
    {
    }

    protected virtual void OnServiceData(byte[] b)
    {
    }
}
