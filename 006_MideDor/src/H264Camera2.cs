/*
 * Receives an H.264 stream over HTTP. SendRequest resets the decoder and builds the request path
 * from the stream type before the base class sends it. StartReceiving hands the network stream to
 * ChunkReader2, whose callback splits each chunk at H.264 start codes, feeds every piece to the
 * decoder and flushes it. Decoded frames come back through OnH264Frame, which stamps and pushes
 * them.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

internal class H264Camera2 : FrameCameraBase
{
    protected ChunkReader2 Reader;
    protected FrameDispatcher5 Decoder = new FrameDispatcher5();

    public H264Camera2(ConnectionParameters conParams,
                       SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Decoder.FrameDecoded = new FrameDispatcher5.H264FrameHandler(OnH264Frame);
    }

    protected override bool SendRequest()
    {
        Decoder.Reset();
        Host = NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Host, conParams.Address);
        Port = Int32.Parse(NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Port, "80"));
        // Only Live1 selects profile 1; every other stream type, Live2 included, gets profile 2.
        Path = string.Format("/video/ACVS-H264.cgi?profileid={0}", subParams.StreamType == StreamTypes.Live1 ? 1 : 2);
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);

        return base.SendRequest();
    }

    protected override void StartReceiving()
    {
        Reader = new ChunkReader2(Stream, new Action<byte[]>(OnDataReceived));
        Reader.Start();
    }

    private void OnDataReceived(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        List<byte[]> frames = NalUnitSplitter6.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        foreach (byte[] frame in frames)
        {
            Decoder.AddData(frame, 0, frame.Length, false, StreamId, ref FrameIndex);
        }
        // Flush runs once per chunk, after all of that chunk's pieces have been added.
        Decoder.Flush(StreamId, ref FrameIndex);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase2.StampFrame(frame);
        base.PushFrame(frame);
    }

    /// <summary>
    /// This class sets Path directly in SendRequest rather than through these methods, which both
    /// return null.
    /// </summary>
    protected override string GetPrimaryPath()
    {
        return null;
    }

    protected override string GetSecondaryPath()
    {
        return null;
    }
}
