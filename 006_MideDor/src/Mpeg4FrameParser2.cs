using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Basic.Math;

public class Mpeg4FrameParser2
{
    protected Gardalor.IBytesMemoryManager memoryManager;
    /// <summary>
    /// Must be assigned before OnFrameData completes a frame, since it is invoked without a null
    /// check.
    /// </summary>
    public FrameReceivedHandler FrameReceived;
    /// <summary>
    /// Stays null until all three headers are known, and every non-header packet is discarded while
    /// it is null.
    /// </summary>
    protected byte[] specInitData = null;
    protected Gardalor.Frames.RawFrame[] frameBuffer = null;
    protected long unusedCounterA = 0;
    protected long unusedCounterB = 0;
    protected long unusedCounterC = 0;
    protected long gopFrameCount = 0;
    protected byte[] sequenceHeader = null;
    protected byte[] visualObjectLayerHeader = null;
    protected byte[] visualObjectHeader = null;
    /// <summary>
    /// True after construction and after Reset, and while it is true P frames are dropped.
    /// </summary>
    protected bool expectingIFrame = true;
    protected List<ByteSearch.ByteSegment> pendingPackets = new List<ByteSearch.ByteSegment>();//буфер Slice-фреймов

    public Mpeg4FrameParser2()
        : base()
    {
        memoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        frameBuffer = new RawFrame[512];
    }

    public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);
    
    public virtual void Reset()
    {
        expectingIFrame = true;
        sequenceHeader = null;
        visualObjectLayerHeader = null;
        visualObjectHeader = null;
        specInitData = null;
        pendingPackets.Clear();
    }

    /// <summary>
    /// The stored headers must all be non-null. For example, headers of 18, 9 and 20 bytes give 47
    /// bytes, with the 0xB0 packet at 0, the 0xB5 packet at 18 and the 0x20–0x2F packet at 27.
    /// </summary>
    private void BuildSpecInitData()
    {
        specInitData = new byte[sequenceHeader.Length
            + visualObjectLayerHeader.Length + visualObjectHeader.Length];
        Buffer.BlockCopy(sequenceHeader, 0, specInitData, 0,
            sequenceHeader.Length);
        Buffer.BlockCopy(visualObjectLayerHeader, 0, specInitData,
            sequenceHeader.Length, visualObjectLayerHeader.Length);
        Buffer.BlockCopy(visualObjectHeader, 0, specInitData,
            sequenceHeader.Length + visualObjectLayerHeader.Length, visualObjectHeader.Length);
    }

    /// <summary>
    /// Sums the lengths first, then copies in order. For example, a 47-byte specInitData plus
    /// packets of 10 and 1500 bytes gives 1557 bytes, header first. With withSpecInitData true,
    /// specInitData must be non-null, which ParseFrame guarantees by returning early while it is
    /// null.
    /// </summary>
    private Gardalor.IReferencedBytes CollectFrameData(bool withSpecInitData)
    {
        int totalLength = 0;
        if (withSpecInitData)
            totalLength += specInitData.Length;
        foreach (ByteSearch.ByteSegment segment in pendingPackets)
            totalLength += segment.Length;
        byte[] data = null;
        data = new byte[totalLength];
        int position = 0;
        if (withSpecInitData)
        {
            Buffer.BlockCopy(specInitData, 0, data, position, specInitData.Length); position += specInitData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in pendingPackets)
        {
            Buffer.BlockCopy(segment.Data, segment.Offset, data, position, segment.Length); position += segment.Length;
        }
        return memoryManager.CreateReferencedBytesFrom(data);
    }

    public void OnFrameData(byte[] buffer, int offset, int length, Guid channelId, ref long bytesProcessed)
    {
        Gardalor.Frames.Video.RawMPEG4Frame frame = ParseFrame(buffer, offset, length, channelId, ref bytesProcessed);
        if (frame != null)
            FrameReceived(frame);
    }

    protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] buffer, int offset, int length, Guid channelId, ref long bytesProcessed)
    {
        Gardalor.Frames.Video.RawMPEG4Frame frame = null;
        // Rejects null buffers, packets too short to hold the start code byte, and lengths running
        // past the buffer end. bytesProcessed is never written.
        if (buffer == null || length < 4 || buffer.Length - offset < length)
            return frame;
        int startCode = buffer[offset + 3];
        switch ((int)startCode)
        {
            case 0xb0:
            case 0xb5:
            case 0x20:
            case 0x21:
            case 0x22:
            case 0x23:
            case 0x24:
            case 0x25:
            case 0x26:
            case 0x27:
            case 0x28:
            case 0x29:
            case 0x2a:
            case 0x2b:
            case 0x2c:
            case 0x2d:
            case 0x2e:
            case 0x2f:
                break;
            default:
                if (specInitData == null) return frame;
                // The 0xB6 packet that ends a frame is queued too, so it is part of that frame's
                // data.
                pendingPackets.Add(new ByteSearch.ByteSegment(buffer, offset, length));
                if (startCode == 0xb6)
                {
                    // A 0xB6 packet without a fifth byte closes no frame, so it stays queued and
                    // becomes part of the next frame.
                    if (length < 5) return frame;
                    // The top two bits select the coding type: 0x00 gives 0 (I), 0x40 gives 1 (P),
                    // 0x80 gives 2 and 0xC0 gives 3.
                    switch (((int)buffer[offset + 4]) >> 6)
                    {
                        case 1:
                            if (!expectingIFrame)
                            {
                                Gardalor.Frames.Video.RawMPEG4PFrame pFrame = new Gardalor.Frames.Video.RawMPEG4PFrame();
                                pFrame.UndecodedRefData = CollectFrameData(false);
                                pendingPackets.Clear();
                                frame = TrackGovSize(pFrame);
                            }
                            else
                                pendingPackets.Clear();
                            break;
                        case 0:
                            Gardalor.Frames.Video.RawMPEG4IFrame iFrame = new Gardalor.Frames.Video.RawMPEG4IFrame();
                            iFrame.UndecodedRefData = CollectFrameData(true);
                            frame = PrepareIFrame(iFrame);
                            expectingIFrame = false;
                            break;
                        case 2:
                            pendingPackets.Clear();
                            // The queue is cleared before throwing, so the next packet starts a
                            // fresh frame, while the headers and expectingIFrame are kept.
                            throw new Exception("Неверный тип КАДРА : тип кадра = B");
                        default:
                            pendingPackets.Clear();
                            throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                    }
                    pendingPackets.Clear();
                }
                return frame;
        }
        // Header packets never yield a frame. Each one is compared with its stored copy and is
        // copied into a new array only when the bytes differ.
        bool headerChanged = false;
        if (startCode == 0xb0)
        {
            if (ByteSearch.RangeEquals(sequenceHeader, 0,
                          sequenceHeader == null ? 0 : sequenceHeader.Length, buffer, offset, length) == false)
            {
                sequenceHeader = new byte[length];
                System.Array.Copy(buffer, offset, sequenceHeader, 0, length);
                headerChanged = true;
            }
        }
        else if (startCode == 0xb5)
        {
            if (ByteSearch.RangeEquals(visualObjectLayerHeader, 0,
                          visualObjectLayerHeader == null ? 0 : visualObjectLayerHeader.Length, buffer, offset, length) == false)
            {
                visualObjectLayerHeader = new byte[length];
                System.Array.Copy(buffer, offset, visualObjectLayerHeader, 0, length);
                headerChanged = true;
            }
        }
        else if (ByteSearch.RangeEquals(visualObjectHeader, 0,
                     visualObjectHeader == null ? 0 : visualObjectHeader.Length, buffer, offset, length) == false)
        {
            visualObjectHeader = new byte[length];
            System.Array.Copy(buffer, offset, visualObjectHeader, 0, length);
            headerChanged = true;
        }
        // specInitData is rebuilt only when a header changed and all three are present and
        // non-empty. Identical repeated headers leave it untouched.
        if (headerChanged && sequenceHeader != null && visualObjectLayerHeader != null && visualObjectHeader != null)
            if (sequenceHeader.Length != 0 && visualObjectLayerHeader.Length != 0 && visualObjectHeader.Length != 0)
                BuildSpecInitData();
        return frame;
    }

    protected Gardalor.Frames.Video.RawMPEG4IFrame PrepareIFrame(Gardalor.Frames.Video.RawMPEG4IFrame frame)
    {
        gopFrameCount = 0;
        // The array reference is shared, and a rebuild allocates a new array, so earlier frames
        // keep the headers they were built with.
        frame.SpecInitData = specInitData;
        return frame;
    }

    protected Gardalor.Frames.Video.RawMPEG4PFrame TrackGovSize(Gardalor.Frames.Video.RawMPEG4PFrame frame)
    {
        if ((gopFrameCount += 1) > CameraSettings.MaxGovSize)
            throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        return frame;
    }
}
