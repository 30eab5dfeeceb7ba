/*
 * Reassembles H.264 frames from NAL units that each begin with a 4-byte start code, including the
 * RTP aggregation (STAP-A, STAP-B) and fragmentation (FU-A, FU-B) payload types. ParseNalUnit
 * stores SPS and PPS, and BuildSpecInitData joins them into init data that also primes the
 * slice-header parser. Slice data is appended as segments to one shared AccessUnitBuffer. When the
 * caller passes buildFrame, or calls FlushPendingFrame, EmitFrame concatenates the segments, puts
 * the init data in front for I-frames and raises FrameReceived. P-frames are dropped until an
 * I-frame has been emitted, and Reset returns to waiting for parameter sets and an I-frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Frames.Video;
using Gardalor.Frames;

using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler3 {
    /// <summary>
    /// Cuts a byte stream at every 3-byte start code and gives each unit a leading zero, so each
    /// result starts with 00 00 00 01. For 00 00 01 67 AA 00 00 01 68 BB the results are 00 00 00
    /// 01 67 AA and 00 00 00 01 68 BB.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data) {
        byte[] startCode = new byte[] { 0, 0, 1 };
        List<byte[]> result = new List<byte[]>(4);
        // Empty or null input yields an empty list, never null.
        if (data == null || startCode == null || data.Length < 1 || startCode.Length < 1) { return result; }
        int pos = ByteSearch.IndexOf2(data, startCode, 0, data.Length);
        int next;
        while (pos >= 0) {
            if (pos + startCode.Length > data.Length) { break; }
            next = ByteSearch.IndexOf2(data, startCode, pos + startCode.Length, data.Length - pos - startCode.Length);
            // A later start code ends the current unit there; otherwise the unit runs to the end
            // of the data.
            if (next > 0) {
                byte[] unit;
                unit = new byte[next - pos + 1];
                unit[0] = 0;
                Buffer.BlockCopy(data, pos, unit, 1, unit.Length - 1);
                result.Add(unit);
            } else {
                byte[] tail;
                tail = new byte[data.Length - pos + 1];
                tail[0] = 0;
                Buffer.BlockCopy(data, pos, tail, 1, tail.Length - 1);
                result.Add(tail);
            }
            // A negative search result ends the loop after the tail has been added.
            pos = next;
        }
        return result;
    }
    /// <summary>
    /// Collects the pieces of one frame until EmitFrame joins them; NalSliceType stays -1 until a
    /// slice header has been parsed, and EmitFrame refuses to build while it is -1.
    /// </summary>
    public class AccessUnitBuffer {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        public int NalSliceType = -1;
        public AccessUnitBuffer() { }
        public AccessUnitBuffer(byte[] specInitData) {
            SpecInitData = specInitData;
        }
    }
    // Событие, возникающее после формирования I или P - кадра
    public delegate void FrameReceivedHandler(RawH264Frame _frame);
    /// <summary>
    /// Invoked directly by EmitFrame, so a handler must be attached before any frame completes.
    /// </summary>
    public FrameReceivedHandler FrameReceived;
    
	protected Gardalor.IBytesMemoryManager MemoryManager;
	 
    protected byte[] SpecInitData;
    /// <summary>
    /// Фрейм исходного кодека, к которому привязан порядковый номер кадра
    /// </summary>
    protected Gardalor.Frames.RawFrame[] FramePool;
    // Номер кадра, следующего за последним попавшим в буфер H264
    protected long Timestamp;
    // Серийный номер кадра начиная от момента включения
    protected long SerialNumber;
    // Номер кадра, относительно начала GOV
    protected long GovFrameIndex;
    // Размер текущей GOV
    protected long GovCounter;
    /// <summary>
    /// While true, completed P-frames are discarded; the first emitted I-frame clears it.
    /// </summary>
    protected bool AwaitingIFrame = true;
    protected SliceHeaderParser SliceContext = new SliceHeaderParser();
    /// <summary>
    /// Used only to check a candidate SPS+PPS pair, so a rejected pair never reaches SliceContext.
    /// </summary>
    protected SliceHeaderParser ValidationContext = new SliceHeaderParser();

	/// <summary>
	/// Конструктор
	/// </summary>
	public H264FrameAssembler3() {
        MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
		FramePool = new Gardalor.Frames.RawFrame[512];
	}
    /// <summary>
    /// Сброс поточного состояния параметров для начала наполнения кэша
    /// </summary>
	public void Reset() {
        // Also clears the pending segments and gives SliceContext a fresh parser, so slices are
        // ignored until both parameter sets arrive again and BuildSpecInitData succeeds.
        AwaitingIFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        _frameBuffer.Segments.Clear();
        _frameBuffer.SpecInitData = null;
        SliceContext = new SliceHeaderParser();
	}

    /// <summary>
    /// Выделение типа NAL unit
    /// </summary>
    /// <param name="data">кадр</param>
    /// <param name="offset">смещение данных о типе кадра</param>
    /// <returns>Тип кадра</returns>
	protected int GetNalUnitType(byte[] data, int offset) { return data[offset] & 0x1F; }

    private int _lastSliceHeaderValue;
    private int _nalSliceType;
    /// <summary>
    /// Sizes the output first, then copies into one array. With 30 bytes of init data and segments
    /// of 4 and 1200 bytes, an I-frame gets 1234 bytes and a P-frame 1204.
    /// </summary>
    protected void EmitFrame(AccessUnitBuffer buffer, Guid frameId, ref long referenceStamp) {
        if (buffer.NalSliceType == -1) {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }

        if (buffer.SpecInitData == null) {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        // B-frames and unknown types throw below. ParseNalUnit's finally still clears the
        // segments, so the next frame starts empty.
        var frameType = SliceHeaderParser.ToFrameType(buffer.NalSliceType);
        int size = 0;
        if (frameType == H264_FrameTypes.I) size += buffer.SpecInitData.Length;
        foreach (ByteSearch.ByteSegment part in buffer.Segments) size += part.Length;
        byte[] content = null;
        content = new byte[size];
        int position = 0;
        if (frameType == H264_FrameTypes.I) {
            Buffer.BlockCopy(buffer.SpecInitData, 0, content, position, buffer.SpecInitData.Length);
            position += buffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment part in buffer.Segments) {
            Buffer.BlockCopy(part.Data, part.Offset, content, position, part.Length);
            position += part.Length;
        }
        RawH264Frame result = null;
        switch (frameType) {
            case H264_FrameTypes.P:
                if (!AwaitingIFrame) {
                    var frame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(content));
                    result = TrackGovSize(frame);
                }
                break;
            case H264_FrameTypes.I:
                var iFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(content));
                // SPS,PPS находятся в буфере, данные уже получены
                result = PrepareIFrame(iFrame);
                AwaitingIFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (result != null) {
            // Изображение сформировано, отдаем его наружу
            FrameReceived(result);
        }
    }

    private byte[] _sps; // SPS-набор
    private byte[] _pps; // PPS-набор
    private int _dataOffset = 0; // Смещения до данных кадра отностельно NAL unit начала кадра
    // Требуется добавить стартовый код перед данными кадра
    private bool _hasFrameStart = false;
    // Объединение SPS и PPS в данные инициализации
    private void BuildSpecInitData() {
        byte[] combined = new byte[_sps.Length + _pps.Length];
        Buffer.BlockCopy(_sps, 0, combined, 0, _sps.Length);
        Buffer.BlockCopy(_pps, 0, combined, _sps.Length, _pps.Length);
        // The pair is accepted only when the check returns 0; otherwise the previous init data and
        // parser state stay in effect.
        if (ValidationContext.ParseParameterSets(combined) == 0) {
            SpecInitData = combined;
            _frameBuffer.SpecInitData = SpecInitData;
            SliceContext.ParseParameterSets(SpecInitData);
        }
    }

    private AccessUnitBuffer _frameBuffer = new AccessUnitBuffer();
    private int _sliceHeaderValue;
	/// <summary>
	/// Получение очередного пакета H264
	/// </summary>
	/// <param name="data">Пакет от потока</param>
	/// <param name="offset">Смещение пакета</param>
	/// <param name="length">Длина пакета</param>
	/// <param name="buildFrame">Указывается, нужно ли сформировать кадр</param>
	/// <param name="frameId">GUID кадра</param>
	/// <param name="referenceStamp">Буфер для расчета эталонной метки времени</param>
	public void ParseNalUnit(byte[] data, int offset, int length, bool buildFrame, Guid frameId, ref long referenceStamp) {
        // Data is expected to begin with a 4-byte start code, so the NAL header is at offset + 4,
        // and anything shorter than 5 bytes is ignored.
        if (data == null || length < 5 || data.Length - offset < length) { return; }

        _dataOffset = 0; // Сбрасывание смещения
        _hasFrameStart = false; // Смещение не содержит начала кадра 

        int nalType = GetNalUnitType(data, offset + 4);
        // SPS and PPS are kept with their start code. They are replaced only when the bytes
        // differ, and init data is rebuilt only after a change with both sets present.
        if (nalType == 7 || nalType == 8) {
            // Запись массива 
            bool updated = false;
            if (nalType == 7) {
                if (!ByteSearch.RangeEquals(_sps, 0, _sps == null ? 0 : _sps.Length, data, offset, length)) {
                    _sps = new byte[length];
                    Array.Copy(data, offset, _sps, 0, length);
                    updated = true;
                }
            } else if (!ByteSearch.RangeEquals(_pps, 0, _pps == null ? 0 : _pps.Length, data, offset, length)) {
                _pps = new byte[length];
                Array.Copy(data, offset, _pps, 0, length);
                updated = true;
            }
            if (updated && _sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0) {
                if (SpecInitData == null) {
                    BuildSpecInitData();
                } else {
                    BuildSpecInitData();
                }
            }
            return;
        }
        // Aggregation packets are let through even before initialization because they may carry
        // the SPS and PPS.
        if (!SliceContext.IsInitialized() && nalType != 24 && nalType != 25) {
            return;
        }
        int headerOffset = 1; // Смещение НАЧАЛА ДАННЫХ КАДРА + 1 (пропуск типа) отностельно NAL-unit
        // Plain slices are appended whole, start code included, after their header sets the
        // buffer's slice type.
        if (nalType == 5 || nalType == 1) { 
            headerOffset = SliceContext.ParseSliceHeader(data, offset + 4, ref _frameBuffer.NalSliceType, ref _sliceHeaderValue);
            _dataOffset = 0;
        } else {
            switch (nalType) {
                case 6: return;
                case 0:
                case 2:
                case 3:
                case 4:
                    Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                    return;

                case 28: { // FU-A
                        if (data.Length - offset < 6) { return; }
                        // On the first fragment (S bit 0x80) the FU header byte is overwritten
                        // with a rebuilt NAL header. It takes F and NRI from the indicator and the
                        // type from the FU header: indicator 0x7C with header 0x85 gives 0x65. The
                        // data then starts there behind a prepended start code. This changes the
                        // caller's array.
                        if ((data[offset + 5] & 0x80) == 0x80) {
                            headerOffset = SliceContext.ParseSliceHeader(data, offset + 5, ref _frameBuffer.NalSliceType, ref _sliceHeaderValue);
                            _dataOffset = 5;
                            data[offset + 5] = (byte)((((data[offset + 4] & 0xE0)) | (data[offset + 5] & 0x1F)));
                            _hasFrameStart = true;
                        } else if ((data[offset + 5] & 0x40) == 0x40) {
                            // Later fragments (end bit 0x40 or neither bit) skip the indicator and
                            // FU header, so their payload continues the previous fragment
                            // directly.
                            _dataOffset = 6;
                        } else {
                            _dataOffset = 6;
                        }
                        break;
                    }
                case 24: { // STAP-A
                        // Each aggregated unit has a 2-byte big-endian size (00 0A means 10) and
                        // is copied behind a new 00 00 00 01 start code, then parsed recursively.
                        // Only the unit that reaches the packet end may trigger frame building,
                        // and a size running past the packet stops the loop.
                        for (int pos = offset + 5; pos + 1 < offset + length;) {
                            ushort size = (ushort)((data[pos + 1] | data[pos] << 8));
                            pos += 2;
                            if (size > offset + length - pos) break;
                            byte[] unit = new byte[size + 4];
                            unit[3] = 1;
                            Buffer.BlockCopy(data, pos, unit, 4, size);
                            ParseNalUnit(unit, 0, unit.Length, buildFrame && pos + size >= offset + length, frameId, ref referenceStamp);
                            pos += size;
                        }
                    }
                    return;
                case 29: { // FU-B
                        if (data.Length - offset < 8) { return; }
                        // FU-B carries a 2-byte decoding order number after the FU header, so the
                        // rebuilt header sits at offset + 7 and continuation data starts at offset
                        // + 8.
                        if ((data[offset + 5] & 0x80) == 0x80) 
                        {
                            headerOffset = SliceContext.ParseSliceHeader(data, offset + 7, ref _frameBuffer.NalSliceType, ref _sliceHeaderValue);
                            data[offset + 7] = (byte)((((data[offset + 4] & 0xE0)) | (data[offset + 5] & 0x1F)));
                            _hasFrameStart = true;
                            _dataOffset = 7;
                        } 
                        else if ((data[offset + 5] & 0x40) == 0x40) 
                        {
                            _dataOffset = 8;
                        }
                        else
                        {
                            _dataOffset = 8;
                        }
                        break;
                    }
                case 25: { // STAP-B
                        // поток STAP-B всегда идет в порядке убывания dond, поэтому поиск наименьшего смещения DON не требуется
                        for (int start = offset + 7; start + 1 < offset + length;) {
                            ushort packetSize = (ushort)((data[start + 1] | data[start] << 8));
                            start += 2;
                            if (packetSize > offset + length - start) break;
                            byte[] subFrame = new byte[packetSize + 4];
                            subFrame[3] = 1;
                            Buffer.BlockCopy(data, start, subFrame, 4, packetSize);
                            ParseNalUnit(subFrame, 0, subFrame.Length, buildFrame && start + packetSize >= offset + length, frameId, ref referenceStamp);
                            start += packetSize;
                        }
                        return;
                    }
                default:
                    // Types 26, 27, 30 and 31 fall past this check and are appended whole.
                    if (nalType >= 9 && nalType <= 23) {
                        Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                        return;
                    }
                    break;
            } // switch nalType
        }

        if (_hasFrameStart) {
            // в начало буфера добавить стартовый код
            _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(data, offset + _dataOffset, length - _dataOffset));
        _lastSliceHeaderValue = _sliceHeaderValue;
        if (buildFrame) {
            // Формирование буфера
            try {
                EmitFrame(_frameBuffer, frameId, ref referenceStamp);
            } finally {
                // Clearing in finally empties the buffer even when EmitFrame throws for a B-frame
                // or an oversized GOV.
                _frameBuffer.Segments.Clear();
            }
        }
    }
    
    public void FlushPendingFrame(Guid frameId, ref long referenceStamp) {
        // Nothing is emitted while the buffer is empty or before init data has been set.
        if (_frameBuffer.Segments.Count < 1 || _frameBuffer.SpecInitData == null) return;
        EmitFrame(_frameBuffer, frameId, ref referenceStamp);
        _frameBuffer.Segments.Clear();
    }
	
    /// <summary>
    /// RawH264IFrame
    /// </summary>
    /// <param name="frame"></param>
    /// <returns></returns>
	protected RawH264IFrame PrepareIFrame(RawH264IFrame frame) {
        // The count restarts, so the next P-frame counts as 1.
        GovCounter = 0;
        frame.SpecInitData = SpecInitData;
		return frame;
	}

	protected RawH264PFrame TrackGovSize(RawH264PFrame frame) {
        // The counter is incremented before comparison. If the limit were 60, the 61st P-frame
        // after an I-frame would throw.
        if (++this.GovCounter > CameraSettings.MaxGovSize) {
            throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
		return frame;
	}
}
