/*
 * Turns RTP H.264 payloads into whole frames. PushRtpPayload reads the low five bits of each
 * payload's first byte. Aggregation and fragmentation types 24–29 are unpacked by
 * RtpPayloadUnpacker, and other types go to a StartCodeSplitter cached per type, which hands units
 * to the handler it was built with. ProcessSingleNal stores SPS and PPS per id and rebuilds them
 * into a start-code-prefixed header, passes SEI to OnSeiReceived, and appends slices behind a
 * start code while the first slice fixes the slice type. GetNextFrame builds one frame from the
 * collected data and then clears it, so all units of a frame must be pushed before the frame is
 * taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel.H264;
using MideDor.DevCon.Valnovan.Video.Basic.Parsing.H264;

/// <summary>
/// Формирует H264-кадры из полезной нагрузки RTP-пакетов.
/// Не потокобезопасен для записи
/// </summary>
public class H264FileStreamer {
    #region PrivateFields
    private int _iFrameCounter;
    private byte[] _videoInitialInformation;
    private readonly IBytesMemoryManager _memoryManager;
    /// <summary>
    /// End bit of the last FU-A or FU-B header; other packet types leave it unchanged.
    /// </summary>
    private bool _framing;
    private bool _gopTimeToReportedLagging = true;
    /// <summary>
    /// Parameter sets keyed by the id read from the unit itself.
    /// </summary>
    private readonly Dictionary<int, byte[]> _spsBuffers = new Dictionary<int, byte[]>();
    private readonly Dictionary<int, byte[]> _ppsBuffers = new Dictionary<int, byte[]>();
    private readonly Dictionary<NALPacketizationMode, StartCodeSplitter> _handlers3 = new Dictionary<NALPacketizationMode, StartCodeSplitter>();
    /// <summary>
    /// slice_type of the first slice in the frame being collected, or -1 when not yet read; cleared
    /// after each GetNextFrame and by Reset.
    /// </summary>
    private int _idrSliceType = -1;
    private readonly ChecksumCalculator _chunkReceiver = new ChecksumCalculator(10);
    /// <summary>
    /// Exp-Golomb reader reused for SPS/PPS ids and slice headers; it is pointed at the current
    /// buffer before each read.
    /// </summary>
    private readonly ExpGolombReader _sps = new ExpGolombReader(new ByteBitSource());
    private readonly RtpPayloadUnpacker _payloadUnpacker = new RtpPayloadUnpacker();
    #endregion

    /// <summary>
    /// When set and returning false for a NAL unit (buffer, offset, count), ProcessSingleNal
    /// discards that unit.
    /// </summary>
    public Func<byte[], int, int, bool> NalFilter;

    public bool IsFragmentEnd {
        get {
            return _framing;
        }
    }

    /// <summary>
    /// Annex B four-byte start code placed before every unit in the header and in the collected
    /// data.
    /// </summary>
    public static readonly byte[] StartCodePrefix = new byte[] { 0, 0, 0, 1 };
    public static readonly uint DefaultBufferSize = 65536u;

    #region Constructors
    public H264FileStreamer(IBytesMemoryManager memoryManager, Func<byte[], int, int, bool> nalPacketSkipper = null) {
        _memoryManager = memoryManager;
        NalFilter = nalPacketSkipper;
    }
    #endregion

    #region ProtectedMethods
    /// <summary>
    /// Сформировать RawH264-кадр из PPS-, SPS- и Slice-NALPacket'ов
    /// </summary>
    protected RawH264Frame BuildRawFrame() {
        // These early returns leave the collected data untouched; GetNextFrame still drops it
        // afterwards.
        if (_videoInitialInformation == null) {
            Logger.Log("Невозможно сформировать кадр, отсутствует инициализирующая информация");
            return null;
        }
        if (_idrSliceType == -1) {
            Logger.Log("Невозможно сформировать кадр, т.к. не определен тип слайса");
            return null;
        }
        var type = MapNalToFrameType(_idrSliceType);
        int totalLength = 0;
        if (type == H264_FrameTypes.IFrame) {
            totalLength += _videoInitialInformation.Length;
        }
        totalLength += _chunkReceiver.ReceivedDataSize();
        var referencedBytes = _memoryManager.CreateReferencedBytes(totalLength);
        int offset = referencedBytes.Offset;
        if (type == H264_FrameTypes.IFrame) {
            Buffer.BlockCopy(_videoInitialInformation, 0, referencedBytes.Buffer, offset, _videoInitialInformation.Length);
            offset += _videoInitialInformation.Length;
        }
        // DefragmentData yields the collected start-code-prefixed units as one contiguous slice,
        // copied after the header if there is one.
        var slice = _chunkReceiver.DefragmentData();
        Buffer.BlockCopy(slice.Buffer, slice.BeginOffset, referencedBytes.Buffer, offset, slice.Length);
        switch (type) {
            case H264_FrameTypes.IFrame:
                _iFrameCounter = 0;
                _gopTimeToReportedLagging = false;
                return new RawH264IFrame(referencedBytes, _videoInitialInformation);
            case H264_FrameTypes.PFrame:
                if (_gopTimeToReportedLagging) {
                    return null;
                }
                if (++_iFrameCounter > CameraSettings.MaxGovSize)
                    throw new DataSizeOutOfRangeException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
                return new RawH264PFrame(referencedBytes);
            default:
                Logger.Log(string.Format("Неверный тип кадра: {0}", (int)type));
                _gopTimeToReportedLagging = true;
                return null;
        }
    }

    /// <summary>
    /// Parses the slice header just after the one-byte NAL header: first_mb_in_slice, then
    /// slice_type, both Exp-Golomb. Returns false with _idrSliceType at -1 if either read fails.
    /// </summary>
    protected bool TryReadSliceType(byte[] rawH264StreamChunkState, int offset, int length) {
        _sps.SetBuffer(rawH264StreamChunkState);
        _sps.InitPos(offset + 1);
        _sps.SetMaximumPos(length);
        _sps.SetBitPosition(0);
        _idrSliceType = -1;
        int firstMbInSlice = _sps.ExpGolombRead();
        if (firstMbInSlice == -1)
            return false;
        _idrSliceType = _sps.ExpGolombRead();
        if (_idrSliceType == -1)
            return false;
        return true;
    }

    /// <summary>
    /// Maps H.264 slice_type, where 5–9 repeat the kinds of 0–4: 0/5 is P, 1/6 is B and 2/7 is I;
    /// SP, SI (3/4/8/9) and any other value give UnknownFrame.
    /// </summary>
    public static H264_FrameTypes MapNalToFrameType(int type) {
        if (type == 0 || type == 5)
            return H264_FrameTypes.PFrame;
        else
            if (type == 1 || type == 6)
                return H264_FrameTypes.BFrame;
            else
                if (type == 2 || type == 7)
                    return H264_FrameTypes.IFrame;
                else
                    return H264_FrameTypes.UnknownFrame;
    }

    protected virtual void OnSeiReceived(byte[] rawH264StreamChunkState, int offset, int length)
    {
    }

    /// <summary>
    /// Accepts the ten slice_type values 0–9; subclasses may narrow this.
    /// </summary>
    protected virtual bool IsValidSliceType(int t)
    {
        return t > -1 && t < 10;
    }
    #endregion
    #region PrivateMethods
    private void UpdateVideoInitialInformation() {
        // Size is one start code per unit plus all unit bytes: one 10-byte SPS and one 4-byte PPS
        // give 2*4+14 = 22.
        _videoInitialInformation = new byte[StartCodePrefix.Length * (_spsBuffers.Count + _ppsBuffers.Count) + _spsBuffers.Values.Sum(x => x.Length) + _ppsBuffers.Values.Sum(x => x.Length)];
        int offset = 0;
        // SPS entries come before PPS; order within each follows the dictionary's enumeration.
        foreach (var section in _spsBuffers.Concat(_ppsBuffers)) {
            var data = section.Value;
            Buffer.BlockCopy(StartCodePrefix, 0, _videoInitialInformation, offset, StartCodePrefix.Length);
            offset += StartCodePrefix.Length;
            Buffer.BlockCopy(data, 0, _videoInitialInformation, offset, data.Length);
            offset += data.Length;
        }
    }

    /// <summary>
    /// Stores a copy of a parameter set under its id and returns true when it is new or its bytes
    /// differ, so the header is rebuilt only on change. A change of equal length is written into
    /// the existing array.
    /// </summary>
    private static bool NALUnitTypeGetter(byte[] b, int offset, int count, int id, Dictionary<int, byte[]> paramSetDict) {
        byte[] data;
        if (!paramSetDict.TryGetValue(id, out data)) {
            data = new byte[count];
            Buffer.BlockCopy(b, offset, data, 0, count);
            paramSetDict.Add(id, data);
            return true;
        } else {
            if (!ByteSearch.RangeEquals(data, 0, data.Length, b, offset, count)) {
                if (data.Length != count)
                    data = new byte[count];
                Buffer.BlockCopy(b, offset, data, 0, count);
                paramSetDict[id] = data;
                return true;
            }
            return false;
        }
    }

    private NALPacketizationMode GetNALPacketType(byte[] b, int offset) {
        // The low five bits of the first byte are nal_unit_type; values 24–29 are the RTP
        // aggregation and fragmentation types.
        return (NALPacketizationMode)(b[offset] & 0x1F);
    }

    private void ProcessVideoDataPacket(byte[] b, int offset, int count) {
        List<ByteDataChunk> cs;
        var type = GetNALPacketType(b, offset);
        // STAP-B and FU-B carry a 2-byte DON; MTAP16 and MTAP24 carry a 2- or 3-byte timestamp
        // offset per unit.
        if (type == NALPacketizationMode.STAP_A) {
            cs = _payloadUnpacker.UnpackStapPackets(b, offset, count, 0);
        } else if (type == NALPacketizationMode.STAP_B) {
            cs = _payloadUnpacker.UnpackStapPackets(b, offset, count, 2);
        } else if (type == NALPacketizationMode.FU_A) {
            cs = _payloadUnpacker.UnpackFragmentationUnits(b, offset, count, 0, out _framing);
        } else if (type == NALPacketizationMode.FU_B) {
            cs = _payloadUnpacker.UnpackFragmentationUnits(b, offset, count, 2, out _framing);
        } else if (type == NALPacketizationMode.MTAP16) {
            cs = _payloadUnpacker.UnpackMultiTimePackets(b, offset, count, 2);
        } else if (type == NALPacketizationMode.MTAP24) {
            cs = _payloadUnpacker.UnpackMultiTimePackets(b, offset, count, 3);
        } else {
            ProcessSingleNal(b, offset, count);
            return;
        }
        // Units taken from the packet pass through the splitter cached for this packet type, whose
        // handler is ProcessSingleNal.
        var h264Dispatcher = GetH264Dispatcher(type);
        foreach (var c in cs)
            h264Dispatcher.ProcessRawH264StreamChunk(c.Buffer, c.BeginOffset, c.Length);
    }

    public void PushRtpPayload(byte[] b, int offset, int count) {
        var type = GetNALPacketType(b, offset);
        // 24–29 are STAP-A, STAP-B, MTAP16, MTAP24, FU-A and FU-B.
        if ((int)type >= 24 && (int)type <= 29)
            ProcessVideoDataPacket(b, offset, count);
        else {
            var h264Dispatcher = GetH264Dispatcher(type);
            h264Dispatcher.ProcessRawH264StreamChunk(b, offset, count);
        }
    }

    private StartCodeSplitter GetH264Dispatcher(NALPacketizationMode type) {
        StartCodeSplitter h264Dispatcher;
        if (!_handlers3.TryGetValue(type, out h264Dispatcher)) {
            // Only type 0 gets ProcessVideoDataPacket as its handler; each splitter is created
            // once per type and reused, so it keeps its own state across calls.
            Action<byte[], int, int> handler = (int)type == 0 ? (Action<byte[], int, int>)this.ProcessVideoDataPacket : this.ProcessSingleNal;
            h264Dispatcher = new StartCodeSplitter(handler, new H264NalDepacketizer(), StartCodePrefix);
            _handlers3.Add(type, h264Dispatcher);
        }
        return h264Dispatcher;
    }

    public void ProcessSingleNal(byte[] b, int offset, int count) {
        if (count < 1) return;
        if (this.NalFilter != null && this.NalFilter(b, offset, count) == false)
            return;
        // nal_ref_idc sits in bits 5–6; zero marks a unit that no other picture references.
        int nalu = b[offset] & 0x1F;
        int refIdc = (b[offset] >> 5) & 0x3;
        if (nalu == 7 || nalu == 8) {
            _sps.SetBuffer(b);
            _sps.SetMaximumPos(count);
            _sps.SetBitPosition(0);
            bool changed;
            if (nalu == 7) {
                // The SPS id follows the header, profile_idc, constraint flags and level_idc, so
                // it starts at byte 4; fewer than 5 bytes cannot hold it.
                if (count < 5) return;
                _sps.InitPos(offset + 4);
                int id = _sps.ExpGolombRead();
                if (id == -1) {
                    Logger.Log("Не удалось определить id SPS");
                    return;
                }
                changed = NALUnitTypeGetter(b, offset, count, id, _spsBuffers);
            } else {
                if (count < 2) return;
                _sps.InitPos(offset + 1);
                int id = _sps.ExpGolombRead();
                if (id == -1) {
                    Logger.Log("Не удалось определить id PPS");
                    return;
                }
                changed = NALUnitTypeGetter(b, offset, count, id, _ppsBuffers);
            }
            if (changed)
                UpdateVideoInitialInformation();
            return;
        } else if (nalu == 6) {
            this.OnSeiReceived(b, offset, count);
            return;
        } else if ((nalu == 5) || (nalu == 1)) {
            // Only the first slice of a frame sets the type, and later slices are appended without
            // parsing. A slice whose header cannot be read is still appended, and BuildRawFrame
            // then returns null for lack of a type.
            if (_idrSliceType == -1) {
                // The header was read but the type is out of range: this slice is discarded and
                // the type is left unset.
                if (TryReadSliceType(b, offset, count) && !IsValidSliceType(_idrSliceType)) {
                    _idrSliceType = -1;
                    return;
                }
            }
        } else if (refIdc == 0) {
            return;
        }
        // Each kept unit enters the collected data behind its own start code, forming an Annex B
        // stream.
        _chunkReceiver.DisassemblyChunk(StartCodePrefix);
        _chunkReceiver.DisassemblyChunk(b, offset, count);
    }

    /// <summary>
    /// Returns null when nothing is collected; otherwise it returns the built frame, or null if
    /// none could be built, and the collected data is cleared either way.
    /// </summary>
    public RawH264Frame GetNextFrame() {
        try {
            if (_chunkReceiver.ReceivedDataSize() == 0)
                return null;
            var frame = BuildRawFrame();
            _chunkReceiver.DropState();
            return frame;
        } catch {
            _chunkReceiver.DropState();
            throw;
        } finally {
            // Runs even when BuildRawFrame throws, so the next frame reads its own slice type. The
            // collected data is dropped whether the build returns or throws.
            this._idrSliceType = -1;
        }
    }

    #endregion

    public void Reset() {
        _gopTimeToReportedLagging = true;
        _chunkReceiver.DropState();
        this._idrSliceType = -1;
        _payloadUnpacker.Reset();
    }
}

/// <summary>
/// Depacketizer given to each StartCodeSplitter; it takes the NAL type from the low five bits and
/// accepts slice types 1 and 5 plus STAP-A, STAP-B, FU-A and FU-B.
/// </summary>
public class H264NalDepacketizer : IChunkFeeder {
    public H264NalDepacketizer() : base(H264FileStreamer.DefaultBufferSize, 3, ByteSearch.IndexOf, false) {
    }

    protected override int GetNalUnitType(int keyValue) {
        return keyValue & 0x1f;
    }

    protected override bool IsSupportedNalType(int t) {
        return t == 5 || t == 1 || t == 24 || t == 25 || t == 28 || t == 29;
    }
}
