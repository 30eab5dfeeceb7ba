/*
 * Abstract base for MPEG-4 sources read through VdgClient, here aliased as VideoStreamReader.
 * OpenStream builds the stream URL from the address, the port and the subclass's GetStreamUrl, and
 * then connects the reader. PlaybackLoop creates a FrameAssembler3 whose finished frames go to
 * PushFrame. It first submits two fixed header sequences and only then starts the reader, passing
 * callbacks and the cancellation token. ClearSources cancels the reader and drops it.
 */
using System;

using System.Threading;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using VideoStreamReader = VdgClient;
using Gardalor.RealTimeFrameProviding;

public abstract class Mpeg4StreamProviderBase : FrameProviderBase9
{
    #region Fields
    private FrameAssembler3 frameAssembler;
    protected VideoStreamReader Reader;
    protected byte[] StartCode;
    /// <summary>
    /// One codec context instance is shared by every Submit call made by this provider.
    /// </summary>
    private readonly IFrameContext frameContext = new RawVideoCodec();
    #endregion

    #region Methods

    public Mpeg4StreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The three-byte 0, 0, 1 prefix, which the fixed header sequences in PlaybackLoop also
        // begin with.
        StartCode = new byte[] { 0, 0, 1 };
    }
	        
    protected override bool OpenStream(CancellationToken token)
    {
        // The two branches differ only in whether audio is requested along with video.
        if (conParams.IsSoundOn)
            Reader = new VideoStreamReader(credentials, ipAddress, port, string.Format("http://{0}:{1}{2}", ipAddress, port, GetStreamUrl()), conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
        else
            Reader = new VideoStreamReader(credentials, ipAddress, port, string.Format("http://{0}:{1}{2}", ipAddress, port, GetStreamUrl()), conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });

        return Reader.Connect();
    }

    protected override void ClearSources()
    {
        // Reader is cleared even if Cancel throws, and the exception is rethrown.
        try
        {
            if (Reader != null)
            {
                Reader.Cancel();
                Reader = null;
            }
        }
        catch (Exception)
        {
            Reader = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // A new assembler is created on each playback run; the handler is attached before the
        // header sequences are submitted, so any frame they produce also reaches PushFrame.
        frameAssembler = new FrameAssembler3(memoryManager);
        frameAssembler.FrameReceived += PushFrame;

        byte[] SubHeader = new byte[] { 0, 0, 1, 0xb0, 1 };
        byte[] PacketHeader = new byte[] { 0, 0, 1, 0xb5, 0x9 };
        // These sequences are fed to the assembler before any camera data, so the stream it
        // assembles starts with them.
        frameAssembler.Submit(SubHeader, 0, SubHeader.Length, true, frameContext);
        frameAssembler.Submit(PacketHeader, 0, PacketHeader.Length, true, frameContext);

        Reader.StartReceiving(OnVideoData, OnAudioData, OnAudioHeader, OnMotionData, token);
    }

    private void OnVideoData(byte[] b)
    {
        // Each received video buffer is submitted whole, with the same flag and shared context as
        // the header sequences.
        frameAssembler.Submit(b, true, frameContext);
    }

    private void OnAudioData(byte[] b)
    {
    }

    private void OnAudioHeader(byte[] b)
    {
    }

    private void OnMotionData(byte[] b)
    {
        bool isMotionDetectionEnabled = conParams.IsCamMDEnabled;
    }
    protected abstract string GetStreamUrl();
    #endregion
}
