/*
 * Reassembles MPEG-4 Part 2 video from a stream of start-code units and raises a FrameReceived
 * event for each complete I- or P-frame. ProcessBuffer hands each unit to ParseMpeg4Frame, which
 * caches the visual object sequence, visual object and video object layer headers and joins them
 * into codecHeader. Other units are queued in pendingSegments until a VOP unit arrives. The queue
 * then becomes one access unit through GetCurrAccesUnit, with codecHeader placed in front for
 * I-frames, and is cleared for the next frame. P-frames are dropped until the first I-frame, and
 * B-frames or unknown types raise exceptions.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class RtspDepacketizer {
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);
    #region Properties
    protected IBytesMemoryManager memoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216, 524288);
    public FrameReceivedHandler FrameReceived;

    /// <summary>
    /// The three cached headers joined in order by CreateMPEG4Init; while it is null, every
    /// non-header unit is discarded.
    /// </summary>
    protected byte[] codecHeader = null;
    protected RawFrame[] frameBuffer = new RawFrame[512];
    protected long reservedCounterOne = 0;
    protected long reservedCounterTwo = 0;
    protected long reservedCounterThree = 0;
    /// <summary>
    /// Number of P-frames since the last I-frame; it is reset in addWithoutReusingRuntimeIFrame and
    /// checked in CheckGovLimit.
    /// </summary>
    protected long gopFrameCount = 0;

    protected byte[] sequenceHeader = null;
    protected byte[] visualObjectHeader = null;
    protected byte[] videoLayerHeader = null;
    /// <summary>
    /// True until an I-frame has been built, so that P-frames with no reference frame are dropped.
    /// </summary>
    protected bool awaitingKeyFrame = true;
    //It's important that we buffer all the segments that belong to the same frame,
    //and then build the frame on the last one.
    protected List<ByteSearch.ByteSegment> pendingSegments = new List<ByteSearch.ByteSegment>();
    #endregion

    /// <summary>
    /// Clears the headers and the queue so that decoding restarts at the next full header set and
    /// I-frame; gopFrameCount is left to the next I-frame to reset.
    /// </summary>
    public virtual void Reset() {
        awaitingKeyFrame = true;
        sequenceHeader = null;
        visualObjectHeader = null;
        videoLayerHeader = null;
        codecHeader = null;
        pendingSegments.Clear();
    }
    #region Work with codec headers
    /// <summary>
    /// Lays out sequence, visual object and video layer headers back to back, so it needs all three
    /// headers to be non-null.
    /// </summary>
    private void CreateMPEG4Init() {
        codecHeader = new byte[sequenceHeader.Length + visualObjectHeader.Length + videoLayerHeader.Length];
        System.Buffer.BlockCopy(sequenceHeader, 0, codecHeader, 0, sequenceHeader.Length);
        System.Buffer.BlockCopy(visualObjectHeader, 0, codecHeader, sequenceHeader.Length, visualObjectHeader.Length);
        System.Buffer.BlockCopy(videoLayerHeader, 0, codecHeader, sequenceHeader.Length + visualObjectHeader.Length, videoLayerHeader.Length);
    }
    #endregion

    #region Work with data and frames
    /// <summary>
    /// Sums the sizes, allocates one array and copies codecHeader (when init is true) and then each
    /// queued segment in arrival order. Example: a 30-byte header with segments of 10 and 2000
    /// bytes gives 2040 bytes, with the header at 0 to 29 and the segments from 30.
    /// </summary>
    private IReferencedBytes GetCurrAccesUnit(bool init) {
        int SumToChangeMem = 0;
        if (init) SumToChangeMem += codecHeader.Length;
        foreach (ByteSearch.ByteSegment struNal in pendingSegments)
            SumToChangeMem += struNal.Size;

        Byte[] MemToChange = null;
        MemToChange = new Byte[SumToChangeMem];

        int offset = 0;

        if (init) {
            System.Buffer.BlockCopy(codecHeader, 0, MemToChange, offset, codecHeader.Length);
            offset += codecHeader.Length;
        }

        foreach (ByteSearch.ByteSegment struNal in pendingSegments) {
            System.Buffer.BlockCopy(struNal.Data, struNal.offset, MemToChange, offset, struNal.Size);
            offset += struNal.Size;
        }
        return memoryManager.CreateReferencedBytesFrom(MemToChange);
    }

    /// <summary>
    /// Raises FrameReceived only when parsing completed a frame; header units and units that only
    /// queue data raise nothing.
    /// </summary>
    public void ProcessBuffer(byte[] data, int offset, int size, Guid clientId, ref long rtpTS) {
        RawMPEG4Frame frame = ParseMpeg4Frame(data, offset, size, clientId, ref rtpTS);
        if (frame != null) {
            FrameReceived(frame);
        }
    }

    protected RawMPEG4Frame ParseMpeg4Frame(byte[] data, int offset, int size, Guid clientId, ref long rtpTS) {
        RawMPEG4Frame currFrame = null;
        // Rejects null data, units shorter than four bytes, and sizes that run past the end of the
        // array.
        if (data == null || size < 4 || data.Length - offset < size) return currFrame;
        // The fourth byte follows the three-byte start code prefix and holds the start code value
        // that selects the unit type.
        int NalNum = data[offset + 3];
        // ------ codec header processing ---------------------------
        switch (NalNum) {
            case 0x0B0: // visual object sequence
            case 0x0B5: // visual object
            case 0x020: case 0x021: case 0x022: case 0x023: // video object layer
            case 0x024: case 0x025: case 0x026: case 0x027:
            case 0x028: case 0x029: case 0x02A: case 0x02B:
            case 0x02C: case 0x02D: case 0x02E: case 0x02F:
                {
                    bool bNeedUpdate = false;
                    if (NalNum == 0x0B0) { // visual object sequence
                        // The cached copy is replaced only when the bytes differ, so repeated
                        // identical headers do not cause codecHeader to be rebuilt.
                        if (!ByteSearch.RangeEquals(sequenceHeader, 0, sequenceHeader == null ? 0 : sequenceHeader.Length, data, offset, size)) {
                            sequenceHeader = new byte[size];
                            Array.Copy(data, offset, sequenceHeader, 0, size);
                            bNeedUpdate = true;
                        }
                    } else if (NalNum == 0x0B5) {// visual object
                        if (!ByteSearch.RangeEquals(visualObjectHeader, 0, visualObjectHeader == null ? 0 : visualObjectHeader.Length, data, offset, size)) {
                            visualObjectHeader = new byte[size];
                            Array.Copy(data, offset, visualObjectHeader, 0, size);
                            bNeedUpdate = true;
                        }
                    }

                    else { // video object layer
                        if (!ByteSearch.RangeEquals(videoLayerHeader, 0, videoLayerHeader == null ? 0 : videoLayerHeader.Length, data, offset, size)) {
                            videoLayerHeader = new byte[size];
                            Array.Copy(data, offset, videoLayerHeader, 0, size);
                            bNeedUpdate = true;
                        }
                    }

                    // codecHeader is rebuilt only after a change and once all three headers are
                    // present and non-empty.
                    if (bNeedUpdate && sequenceHeader != null && visualObjectHeader != null && videoLayerHeader != null
                        && sequenceHeader.Length > 0 && visualObjectHeader.Length > 0 && videoLayerHeader.Length > 0) {

                        CreateMPEG4Init();
                    }
                }
                // Header units never produce a frame and are not queued.
                return currFrame;
        }
        //---------------------------------
        if (codecHeader == null) {
            return currFrame;
        }
        // The unit is queued before its type is checked, so a VOP unit ends up inside its own
        // access unit.
        pendingSegments.Add(new ByteSearch.ByteSegment(data, offset, size));

        if (NalNum == 0xB6) { // VOP
            if (size < 5) return currFrame;
            // The top two bits of the byte after the start code give the coding type; for example,
            // 0x45 >> 6 is 1, a P-frame, and 0x10 >> 6 is 0, an I-frame.
            int FrameType = data[offset + 4] >> 6;

            switch (FrameType) {
                case 1: // P-frame
                    if (!awaitingKeyFrame) {
                        RawMPEG4PFrame pframe = new RawMPEG4PFrame();
                        pframe.UndecodedRefData = GetCurrAccesUnit(false);
                        pendingSegments.Clear();

                        currFrame = CheckGovLimit(pframe);
                    } else {
                        // The data for the dropped P-frame is discarded so that it does not leak
                        // into the next frame.
                        pendingSegments.Clear();
                    }
                    break;
                case 0:// I-Frame:

                    RawMPEG4IFrame iframe = new RawMPEG4IFrame();
                    // I-frames carry codecHeader in front so that a decoder can start from this
                    // frame.
                    iframe.UndecodedRefData = GetCurrAccesUnit(true);

                    currFrame = addWithoutReusingRuntimeIFrame(iframe);
                    awaitingKeyFrame = false;
                    break;

                case 2: // b-frame
                    // The queue is cleared before the throw so that the next frame starts empty.
                    pendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    pendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            pendingSegments.Clear();
        }
        return currFrame;
    }

    /// <summary>
    /// Starts a new GOV count and attaches codecHeader as SpecInitData.
    /// </summary>
    protected RawMPEG4IFrame addWithoutReusingRuntimeIFrame(RawMPEG4IFrame inFrame) {
        gopFrameCount = 0;
        inFrame.SpecInitData = codecHeader;
        return inFrame;
    }
    /// <summary>
    /// Example: with MaxGovSize set to 30, the 31st P-frame after an I-frame throws.
    /// </summary>
    protected RawMPEG4PFrame CheckGovLimit(RawMPEG4PFrame inFrame) {
        gopFrameCount++;
        if (gopFrameCount > CameraSettings.MaxGovSize) {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return inFrame;
    }
    #endregion
}
