/*
 * Receives JPEG video, and optionally AAC audio, through a VcmStreamClient session. Initialize
 * gives the video and metadata streams new ids, resets their timestamps and opens the session.
 * RunLoop hands the frame callbacks and the cancellation token to the client, and StopStream
 * closes the client and drops it. Only buffers that begin with a JPEG start marker reach the base
 * class as raw MJPEG frames.
 */
using System;
using System.Threading;
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

/// <summary>
/// Класс, предоставляющий механизмы для получения JPEG кадров (и звука) через VCM поток камер Vivotek
/// </summary>
public abstract class VivotekVcmSubStream : FrameProviderBase3
{
    protected VcmStreamClient StreamClient;

    #region CTOR
    public VivotekVcmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }
    #endregion

    #region Override methods
    protected override bool Initialize(CancellationToken ct)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;

        // The codec names passed are the enum names in lower case, jpeg and aac. Only the audio
        // form also passes the IPv6 flag.
        if (conParams.IsSoundOn)
        {
            StreamClient = new VcmStreamClient(Credentials2, host, port, conParams.IsNarrow, VcmStreamType.VideoAndAudio,
                VCMtype.JPEG.ToString().ToLower(), VCMtype.AAC.ToString().ToLower(), conParams.IsIpv6Enabled);
        }
        else
        {
            StreamClient = new VcmStreamClient(Credentials2, host, port, conParams.IsNarrow, VcmStreamType.VideoOnly,
                VCMtype.JPEG.ToString().ToLower());
        }

        return StreamClient.OpenSession();
    }

    protected override void StopStream()
    {
        try
        {
            if (StreamClient != null)
            {
                StreamClient.CloseSession();
                StreamClient = null;
            }
        }
        catch (Exception)
        {
            // The client is dropped even when closing throws, so a later StopStream does not try
            // to close it again. The exception still propagates.
            StreamClient = null;
            throw;
        }
    }

    /// <summary>
    /// StreamClient is set only by Initialize, so RunLoop depends on Initialize having run first.
    /// </summary>
    protected override void RunLoop(CancellationToken ct)
    {
        StreamClient.StartReceiving(HandleVideoData, HandleSoundData, ct);
    }
    #endregion

    private void HandleVideoData(byte[] dataBytes)
    {
        if (dataBytes == null || dataBytes.Length == 0)
        {
            return;
        }

        // check if JPeg frame - 0xFF, 0xD8 - SOI (start of image)
        if (dataBytes[0] == 255 && dataBytes[1] == 216)
        {
            RawMJPEGFrame fr = new RawMJPEGFrame();
            FrameProviderBase3.PublishRawFrame(fr);
            fr.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(dataBytes);

            base.HandleLatestRawFrame(fr);
        }
    }

    private void HandleSoundData(byte[] dataBytes)
    {
    }
}
