/*
 * Assembles MPEG-4 elementary-stream units, one start-code unit per ProcessData call, into whole
 * frames raised through FrameReceived. The byte after the three-byte start-code prefix picks the
 * path. Configuration units (0xB0, 0xB5, 0x20–0x2F) are cached, and once all three kinds are
 * present they are joined into ConfigData. Other units are queued in PendingSegments until a VOP
 * unit (0xB6) closes the frame. An I-frame carries ConfigData both as a prefix and as
 * SpecInitData, and it ends the wait for a key frame so that later P-frames are emitted.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

/// <summary>
/// Implement class which obtain compressed data from camera, parse it and got well formatted byte-stream mpeg-4 data.
/// </summary>
public class Mpeg4FrameAssembler
{
    protected IBytesMemoryManager MemoryManager;
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);
    public FrameReceivedHandler FrameReceived;

    /// <summary>
    /// Joined copy of the three cached configuration units. It stays null until all three are
    /// non-empty, and while it is null every non-configuration unit is dropped.
    /// </summary>
    protected byte[] ConfigData = null;

    protected RawFrame[] FramePool;

    public Mpeg4FrameAssembler()
    {
        MemoryManager = FrameServices.GetFactory().CreateBytesMemoryManager(256 * 65536, 512 * (1024));
        FramePool = new RawFrame[512];
    }

    protected long StreamOffset = 0;
    protected long BytesConsumed = 0;
    protected long _frameTimestampmpeg4 = 0;
    protected long _shtimestampmpeg4 = 0;

    protected byte[] SequenceHeader;
    protected byte[] _VOLinfo;
    protected byte[] VideoObjectLayerHeader;

    /// <summary>
    /// True until an I-frame is emitted. While it is set, each P-frame and the units queued before
    /// it are discarded.
    /// </summary>
    protected bool AwaitingKeyFrame = true;
    /// <summary>
    /// Units received since the last frame boundary, in arrival order. getbarray joins them into
    /// one buffer.
    /// </summary>
    protected List<RtspResponseParser.PendingChunk> PendingSegments = new List<RtspResponseParser.PendingChunk>();

    /// <summary>
    /// Clear some internal adapter states, clear byte buffer data.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingKeyFrame = true;
        SequenceHeader = null;
        _VOLinfo = null;
        VideoObjectLayerHeader = null;
        // With ConfigData cleared, ParseFrame ignores picture data again until all three
        // configuration units have arrived anew.
        ConfigData = null;
        PendingSegments.Clear();
    }

    private void makeinit()
    {
        // The order is fixed: the 0xB0 unit, then the 0xB5 unit, then the 0x20–0x2F unit. The
        // caller checks that all three are non-null and non-empty first.
        ConfigData = new byte[SequenceHeader.Length + _VOLinfo.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, ConfigData, 0, SequenceHeader.Length);
        Buffer.BlockCopy(_VOLinfo, 0, ConfigData, SequenceHeader.Length, _VOLinfo.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, ConfigData, SequenceHeader.Length + _VOLinfo.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sizes the output first, then copies into it. For example, 40 bytes of ConfigData with queued
    /// units of 100 and 200 bytes gives a 340-byte buffer: the configuration at 0–39, the first
    /// unit at 40–139 and the second at 140–339. Only I-frames pass init = true.
    /// </summary>
    private IReferencedBytes getbarray(bool init)
    {
        int flen = 0;
        if (init)
        {
            flen += ConfigData.Length;
        }
        foreach (var item0 in PendingSegments)
        {
            flen += item0.Length;
        }

        byte[] arr = null;
        arr = new byte[flen];
        int current = 0;

        if (init)
        {
            Buffer.BlockCopy(ConfigData, 0, arr, current, ConfigData.Length);
            current += ConfigData.Length;
        }
        foreach (var item in PendingSegments)
        {
            Buffer.BlockCopy(item.Data, item.Offset, arr, current, item.Length);
            current += item.Length;
        }
        return MemoryManager.CreateReferencedBytesFrom(arr);
    }

    public void ProcessData(byte[] pC, int offset, int length, Guid rawStreamID, ref long timestamp)
    {
        RawMPEG4Frame rawmpeg4frame = ParseFrame(pC, offset, length, rawStreamID, ref timestamp);
        if (rawmpeg4frame != null)
        {
            FrameReceived(rawmpeg4frame);
        }
    }

    protected RawMPEG4Frame ParseFrame(byte[] pC, int offset, int length, Guid rawStreamID, ref long timestamp)
    {
        RawMPEG4Frame m4 = null;
        // Rejects null input, units shorter than four bytes (the type byte at offset + 3 must
        // exist) and ranges that run past the end of the array.
        if (pC == null || length < 4 ||(pC.Length-offset)<length)
        {
            return m4;
        }

        // True for the 0xB0, 0xB5 and 0x20–0x2F start codes. These units are kept as configuration
        // and are never emitted themselves.
        bool flag3 = (((int)pC[offset + 3] == 0xb0) || ((int)pC[offset + 3] == 0xb5) || ((pC[offset + 3] >= 0x20) && (pC[offset + 3] <= 0x2f)));
        if (flag3)
        {
            bool needmake = false;

            if (pC[offset + 3] == 0xb0)
            {
                // A repeat of the cached unit changes nothing, so ConfigData is rebuilt only when
                // the content actually differs.
                if (!RtspResponseParser.AreEqual(SequenceHeader, 0, (SequenceHeader == null) ? 0 : SequenceHeader.Length, pC, offset, length))
                {
                    SequenceHeader = new byte[length];
                    Array.Copy(pC, offset, SequenceHeader, 0, length);
                    needmake = true;
                }
            }
            else if (pC[offset + 3] == 0xb5)
            {
                if (!RtspResponseParser.AreEqual(_VOLinfo, 0, (_VOLinfo == null) ? 0 : _VOLinfo.Length, pC, offset, length))
                {
                    _VOLinfo = new byte[length];
                    Array.Copy(pC, offset, _VOLinfo, 0, length);
                    needmake = true;
                }
            }
            else
            {
                if (!RtspResponseParser.AreEqual(VideoObjectLayerHeader, 0, (VideoObjectLayerHeader == null) ? 0 : VideoObjectLayerHeader.Length, pC, offset, length))
                {
                    VideoObjectLayerHeader = new byte[length];
                    Array.Copy(pC, offset, VideoObjectLayerHeader, 0, length);
                    needmake = true;
                }
            }

            // Rebuilds only when something changed and all three units exist and are non-empty.
            if (needmake == true && SequenceHeader != null && _VOLinfo != null && VideoObjectLayerHeader != null && SequenceHeader.Length != 0 && _VOLinfo.Length != 0 && VideoObjectLayerHeader.Length != 0)
            {
                makeinit();
            }
            return m4;
        }
        else
        {
            // accumulate raw frames for defining following I or P-frame
            if (ConfigData == null)
            {
                return m4;
            }

            // The unit is queued before its type is checked, so the VOP unit itself ends up last
            // in the frame buffer.
            PendingSegments.Add(new RtspResponseParser.PendingChunk(pC, offset, length));

            if ((int)pC[offset + 3] == 0xb6)
            {
                // A VOP unit without its fifth byte stays queued, and no frame is produced yet.
                if (length < 5)
                {
                    return m4;
                }

                // The top two bits of the byte after the start code are the VOP coding type: 0 =
                // I, 1 = P, 2 = B, 3 = S. For example, 0x40 >> 6 = 1 gives a P-frame.
                int frameType = (int)pC[offset + 4] >> 6;

                if (frameType == 1)
                {
                    if (AwaitingKeyFrame == false)
                    {
                        RawMPEG4PFrame pframe = new RawMPEG4PFrame();
                        pframe.UndecodedRefData = getbarray(false);
                        m4 = CheckGovSize(pframe);
                    }
                    else
                    {
                        PendingSegments.Clear();
                    }
                }
                else if (frameType == 0)
                {
                    RawMPEG4IFrame iframe = new RawMPEG4IFrame();
                    iframe.UndecodedRefData = getbarray(true);
                    m4 = PrepareIFrame(iframe);
                    AwaitingKeyFrame = false;
                }
                else if (frameType == 2)
                {
                    throw new Exception("Invalid frame type: frame type = b");
                }
                else
                {
                    throw new Exception("Invalid frame type (frame is not I, P, B, S)");
                }
                PendingSegments.Clear();
            }
            return m4;
        }
    }

    /// <summary>
    /// Restarts the P-frame counter that CheckGovSize uses and attaches the current ConfigData.
    /// </summary>
    protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame theFrame)
    {
        _shtimestampmpeg4 = 0;

        theFrame.SpecInitData = ConfigData;

        return theFrame;
    }

    /// <summary>
    /// Counts P-frames since the last I-frame. With a GOVsize of 30, the 30th P-frame passes and
    /// the 31st throws.
    /// </summary>
    protected RawMPEG4PFrame CheckGovSize(RawMPEG4PFrame theFrame)
    {
        _shtimestampmpeg4++;

        if (_shtimestampmpeg4 > EncoderSettings.GOVsize)
        {
            throw (new ApplicationException("Too large gov size (more " + EncoderSettings.GOVsize + "), reduce the size of the GOV in the camera setting."));
        }
        return theFrame;
    }

}
