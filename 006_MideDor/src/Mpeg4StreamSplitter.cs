using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class Mpeg4StreamSplitter
{
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

    private const int VISUAL_OBJECT_SEQUENCE_CODE = 176;
    private const int VISUAL_OBJECT_CODE = 181;
    private const int VIDEO_OBJECT_LAYER_FIRST_CODE = 32;
    private const int VIDEO_OBJECT_LAYER_LAST_CODE = 47;
    private const int VIDEO_OBJECT_PLANE_CODE = 182;

    protected IBytesMemoryManager memoryManager;
    public FrameReceivedHandler FrameReceived;

    #region Кадры
    protected byte[] configData;
    protected RawFrame[] frameBuffer;
    protected long firstTimestamp;
    protected long lastTimestamp;
    protected long timestampShift;
    protected long govFrameCount;
    protected byte[] visualObjectSequence;
    protected byte[] visualObject;
    protected byte[] videoObjectLayer;
    protected bool awaitingIFrame = true;

    protected List<ByteSearch.ByteSegment> pendingSegments = new List<ByteSearch.ByteSegment>();

    #endregion

    public Mpeg4StreamSplitter()
    {
        memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
        frameBuffer = new RawFrame[512];
    }

    public virtual void Reset()
    {
        awaitingIFrame = true;
        visualObjectSequence = null;
        visualObject = null;
        videoObjectLayer = null;
        configData = null;
        pendingSegments.Clear();
    }

    #region StreamSplitterForRTSPProvider Members

    /// <summary>
    /// Joins the headers in the order VOS, VO, VOL; for lengths 5, 9 and 18 the result is 32 bytes,
    /// with VO at offset 5 and VOL at offset 14.
    /// </summary>
    private void _setSpecData()
    {
        configData = new byte[visualObjectSequence.Length + visualObject.Length + videoObjectLayer.Length];
        Buffer.BlockCopy(visualObjectSequence, 0, configData, 0, visualObjectSequence.Length);
        Buffer.BlockCopy(visualObject, 0, configData, visualObjectSequence.Length, visualObject.Length);
        Buffer.BlockCopy(videoObjectLayer, 0, configData, visualObjectSequence.Length + visualObject.Length, videoObjectLayer.Length);
    }

    /// <summary>
    /// Sizes the buffer in one pass and copies in a second; with 32 config bytes and segments of 10
    /// and 1200 bytes, the frame is 1242 bytes and the segments land at offsets 32 and 42.
    /// </summary>
    private IReferencedBytes _buildFrameUndecodedData(bool hasIFrameSpecData)
    {
        int frameByteSize = 0;
        if (hasIFrameSpecData)
            frameByteSize += configData.Length;
        foreach (ByteSearch.ByteSegment bs in pendingSegments)
            frameByteSize += bs.Size;

        byte[] frameUndecodedData = null;
        frameUndecodedData = new byte[frameByteSize];

        int offset = 0;

        if (hasIFrameSpecData)
        {
            Buffer.BlockCopy(configData, 0, frameUndecodedData, offset, configData.Length);
            offset += configData.Length;
        }
        foreach (ByteSearch.ByteSegment bs in pendingSegments)
        {
            Buffer.BlockCopy(bs.Data, bs.Offset, frameUndecodedData, offset, bs.Size);
            offset += bs.Size;
        }

        return memoryManager.CreateReferencedBytesFrom(frameUndecodedData);
    }

    public void PushData(byte[] bytes, int offset, int size, Guid originId, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseFrame(bytes, offset, size, originId, ref timestamp);

        if (frame != null)
            FrameReceived(frame);
    }
    /// <summary>
    /// Returns null for every unit that does not complete a frame, including headers and rejected
    /// input.
    /// </summary>
    protected RawMPEG4Frame ParseFrame(byte[] bytes, int offset, int size, Guid originId, ref long timestamp)
    {
        RawMPEG4Frame frame = null;

        // Rejects a null array, units shorter than the four-byte start code, and sizes that run
        // past the array end.
        if (bytes == null ||
            size < 4 ||
            (bytes.Length - offset) < size) // bad data
            return frame;

        // Only the fourth byte is read; the three prefix bytes are not checked.
        int startCode = bytes[offset + 3];

        if (startCode == VISUAL_OBJECT_SEQUENCE_CODE ||
            startCode == VISUAL_OBJECT_CODE ||
            (startCode >= VIDEO_OBJECT_LAYER_FIRST_CODE && startCode <= VIDEO_OBJECT_LAYER_LAST_CODE))
        {
            bool specsChanged = false;

            if (startCode == VISUAL_OBJECT_SEQUENCE_CODE)
            {
                // A null cache is passed with length zero, and the copy is replaced only when the
                // bytes differ, so repeated identical headers leave configData untouched.
                if (!ByteSearch.RangeEquals(visualObjectSequence, 0, visualObjectSequence == null ? 0 : visualObjectSequence.Length, bytes, offset, size))
                {
                    visualObjectSequence = new byte[size];
                    Array.Copy(bytes, offset, visualObjectSequence, 0, size);
                    specsChanged = true;
                }
            }
            else if (startCode == VISUAL_OBJECT_CODE)
            {
                if (!ByteSearch.RangeEquals(visualObject, 0, visualObject == null ? 0 : visualObject.Length, bytes, offset, size))
                {
                    visualObject = new byte[size];
                    Array.Copy(bytes, offset, visualObject, 0, size);
                    specsChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(videoObjectLayer, 0, videoObjectLayer == null ? 0 : videoObjectLayer.Length, bytes, offset, size))
                {
                    videoObjectLayer = new byte[size];
                    Array.Copy(bytes, offset, videoObjectLayer, 0, size);
                    specsChanged = true;
                }
            }
            // configData is rebuilt only after a real change, and only once all three headers are
            // present and non-empty.
            if (specsChanged && visualObjectSequence != null && visualObject != null && videoObjectLayer != null && visualObjectSequence.Length > 0 && visualObject.Length > 0 && videoObjectLayer.Length > 0)
                _setSpecData();
            return frame;
        }

        // Picture data that arrives before the headers is dropped rather than buffered.
        if (configData == null)
            return frame;

        // Added before the plane test, so the plane's own bytes end the frame's data.
        pendingSegments.Add(new ByteSearch.ByteSegment(bytes, offset, size));

        if (startCode == VIDEO_OBJECT_PLANE_CODE)
        {
            if (size < 5)
                return frame;

            // The top two bits give the coding type: a byte of 0x40 yields 1 (P), any byte below
            // 0x40 yields 0 (I), and 0x80 yields 2.
            int dataType = bytes[offset + 4] >> 6;
            switch (dataType)
            {
                case 1:
                    if (!awaitingIFrame)
                    {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = _buildFrameUndecodedData(false);
                        frame = CountPFrame(pFrame);
                    }
                    else
                    {
                        pendingSegments.Clear();
                    }
                    break;
                case 0:
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                    iFrame.UndecodedRefData = _buildFrameUndecodedData(true);
                    frame = PrepareIFrame(iFrame);
                    awaitingIFrame = false;
                    break;

                case 2:
                    pendingSegments.Clear();
                    throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
                // Value 3 is the only value left for two bits, and it also throws; segments are
                // cleared first so the next call starts empty.
                default:
                    pendingSegments.Clear();
                    throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            // Empties the list after both accepted cases, so the next frame starts empty.
            pendingSegments.Clear();
        }
        return frame;
    }

    protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame frame)
    {
        govFrameCount = 0;
        frame.SpecInitData = configData;
        return frame;
    }
    protected RawMPEG4PFrame CountPFrame(RawMPEG4PFrame frame)
    {
        if (++govFrameCount > CameraSettings.MaxGovSize)
        {
            pendingSegments.Clear();
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }
    #endregion

}
