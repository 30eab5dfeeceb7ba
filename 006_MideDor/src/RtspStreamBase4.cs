/*
 * Streaming base that owns a ZalvarenStream client assigned by a subclass and a VideoRegionMonitor
 * built in its constructor. OpenStream starts the monitor and ClearSources stops it. PlaybackLoop
 * makes new video and sound sources, then gives MediaClient.Receive one callback each for video
 * chunks, sound chunks and motion data. Sound chunks have a fixed four-byte marker stripped in
 * place, then go to a G.711 A-law or µ-law codec chosen from the format byte.
 */
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Deprecated;
using Basic.Utils.Network;
using System;
using System.Threading;
using System.Windows; // Rect is in WindowsBase/PresentationCore.

/// <summary>
/// Streaming base that routes video, G.711 sound and motion data from ZalvarenStream into frame
/// sources and the region monitor.
/// </summary>
public abstract class RtspStreamBase4 : CameraStreamBase
{
    /// <summary>
    /// Built once from the usenalunitvalidation setting (default false) and passed with every video
    /// chunk.
    /// </summary>
    private readonly VideoCodec2 nalValidator;

    private VideoStreamDecoder videoSource;

    private AudioFrameDispatcher soundSource;

    protected ZalvarenStream MediaClient;

    protected VideoRegionMonitor RegionMonitor;

    public RtspStreamBase4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Host, port (80 as the fallback) and path are parsed from the address here, before the
        // monitor is built from them.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, 80.ToString()));
        auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
        // The monitor reports through OnMotionRegions with rectangles, or through OnNoMotion.
        RegionMonitor = new VideoRegionMonitor(credentials, ipAddress, port, new Action<Rect[]>(OnMotionRegions), new Action(OnNoMotion));
        bool flag = GetBoolSetting("usenalunitvalidation", false);
        nalValidator = new NalUnitValidator(flag);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        RegionMonitor.Start();
        return true;
    }

    protected override void ClearSources()
    {
        RegionMonitor.Stop();
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        // The frame sources are created on every call to PlaybackLoop, so each streaming run starts
        // with fresh sources and event handlers.
        videoSource = new VideoStreamDecoder(memoryManager);
        videoSource.FrameReceived += new Action<RawVideoFrame>(OnVideoFrame);
        soundSource = new AudioFrameDispatcher(memoryManager);
        soundSource.FrameReceived += new Action<RawSoundFrame>(OnSoundFrame);
        // MediaClient must already be assigned, since a null client here throws
        // NullReferenceException.
        MediaClient.Receive(new Action<ByteDataChunk, byte>(HandleVideoChunk), new Action<ByteDataChunk, byte>(HandleSoundChunk), new Action<ByteDataChunk>(FeedMotionData), b);
    }

    protected virtual void HandleVideoChunk(ByteDataChunk b, byte c)
    {
        // Null or empty chunks are dropped before they reach the decoder.
        if (b == null || b.Length <= 0)
        {
            return;
        }
        videoSource.Submit(b, true, nalValidator);
    }

    protected virtual void HandleSoundChunk(ByteDataChunk b, byte c)
    {
        // Sound is discarded entirely when the connection has sound turned off.
        if (b == null || !conParams.IsSoundOn)
        {
            return;
        }
        RemoveSoundMarkers(b);
        // The byte argument carries the sound format and is read as an EncodingFormats value.
        EncodingFormats encodingFormats = (EncodingFormats)c;
        CodecBase frameFactory = null;
        switch (encodingFormats)
        {
            case EncodingFormats.G711A:
                frameFactory = new G711ACodec();
                break;
            case EncodingFormats.G711U:
                frameFactory = new G711UCodec();
                break;
            case EncodingFormats.G726:
                throw new NotSupportedException("Аудиокодек G726 не поддерживается");
        }
        soundSource.AddData(b, frameFactory);
    }

    public void FeedMotionData(ByteDataChunk b)
    {
        RegionMonitor.ProcessData(b);
    }

    /// <summary>
    /// Removes every occurrence of the four-byte marker in place. Each hit shifts the bytes after
    /// it left over the marker, the search repeats over the shorter data, and Length is reduced
    /// once at the end. Example: in a 10-byte chunk with a marker at index 3, the last 3 bytes are
    /// copied to index 3, the next search covers 6 bytes, and Length ends at 6.
    /// </summary>
    private void RemoveSoundMarkers(ByteDataChunk b)
    {
        int num = 0;
        byte[] pattern = new byte[]
        {
            0,
            1,
            240,
            0
        };
        int num2 = ByteSearch.IndexOf2(b.Buffer, pattern, b.BeginOffset, b.Length);
        while (num2 != -1)
        {
            // The index from IndexOf2 is treated as relative to BeginOffset.
            Buffer.BlockCopy(b.Buffer, b.BeginOffset + num2 + pattern.Length, b.Buffer, b.BeginOffset + num2, b.Length - (num2 + pattern.Length));
            num++;
            // Because the search restarts from the start, it also catches a marker formed by the
            // bytes joined in the previous removal.
            num2 = ByteSearch.IndexOf2(b.Buffer, pattern, b.BeginOffset, b.Length - num * pattern.Length);
        }
        b.Length -= num * pattern.Length;
    }
}
