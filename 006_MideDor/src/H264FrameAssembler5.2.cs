using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using ByteUtils = ByteSearch;

public class H264FrameAssembler5 {
    public delegate void FrameHandler(RawH264Frame frame);
    
    public FrameHandler FrameReceived;

    public static List<byte[]> SplitNalUnits(byte[] data) {
        byte[] startCode = new byte[] {0x00, 0x00, 0x01};  // не бить эту последовательность
        var result = new List<byte[]>(4);  // инициализация лишь для того, чтобы не было реаллокаций - иначе тратится время
        if (data == null || startCode == null || data.Length < 1 || startCode.Length < 1) {
            return result;
        }

        int start = ByteUtils.IndexOfSequence(data, startCode, 0, data.Length);
        while (start >= 0) {
            if (start + startCode.Length > data.Length) {
                break;
            }

            int next = ByteUtils.IndexOfSequence(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
            if (next > 0) {
                byte[] unit = new byte[next - start + 1];
                unit[0] = 0;
                Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
                result.Add(unit);
            } else {
                byte[] tail = new byte[data.Length - start + 1];
                tail[0] = 0;
                Buffer.BlockCopy(data, start, tail, 1, tail.Length - 1);
                result.Add(tail);
                break;
            }
            start = next;
        }
        return result;
    }
    
    protected byte[] SpecInitData;
    protected RawFrame[] RawFrames;
    protected long FrameIndex;  // FrameIdx
    protected long ReferenceTime;  // TimeStamp
    protected long PendingTimestamp;
    protected long GopFrameCount;
    protected bool AwaitingKeyFrame = true;
    private int _nalCount;
    private int _sliceType;
    private byte[] _sps;
    private byte[] _pps;  // SPS будем хранить обязательно с учётом того, что он может пройти несколько циклов из этого класса
    private int _headerSkip;
    private bool _addNalDelimiter;  // добавлять ли 3х байтный НАЛ розделитель в массив с текущим NAL-фреймом
    protected SliceHeaderParser SpsReader = new SliceHeaderParser();
    protected SliceHeaderParser PpsReader = new SliceHeaderParser();
    private FrameBuffer _frameBuffer = new FrameBuffer();
    private int _parsedNalCount;
    protected IBytesMemoryManager MemoryManager;
    
    
    public H264FrameAssembler5() {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);
        RawFrames = new RawFrame[512];
    }
    
    public void Reset() {
        AwaitingKeyFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        SpsReader = new SliceHeaderParser();
        _frameBuffer.Slices.Clear();
    }
    
    protected int GetNalUnitType(byte[] data, int index) {
        return (int)data[index] & 31;
    }
    
    private void BuildSpecInitData() {
        byte[] combined = new byte[_sps.Length + _pps.Length];
        Buffer.BlockCopy(_sps, 0, combined, 0, _sps.Length);
        Buffer.BlockCopy(_pps, 0, combined, _sps.Length, _pps.Length);
        if (PpsReader.Parse(combined) != 0) {
            return;
        }
        SpecInitData = combined;
        _frameBuffer.SpecInitData = SpecInitData;  // чтобы SpecInitData (SPS+PPS) привязывался к кадру самый первый.. (была ошибка ..чтобы к B-кадру привязался)
        SpsReader.Parse(SpecInitData);
    }

    protected void EmitFrame(FrameBuffer buffer, Guid streamId, ref long frameCounter) {
        if (buffer.NalSliceType == -1) {
            Logger.Warning("frameBuffer.NALsliceType == -1");
            return;
        } else if (buffer.SpecInitData == null) {
            Logger.Warning("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(buffer.NalSliceType);
        int size = 0;
        if (frameType == H264_FrameTypes.I) {
            size += buffer.SpecInitData.Length;  // если I-кадр - то добавляем размер SPS+PPS
        }

        foreach (var segment in buffer.Slices) {  // размер всех NAL'ов, составляющих кадр
            size += segment.Length;
        }

        byte[] frameData;
        frameData = new byte[size];  // копирование всех NAL'ов в правильный массив
        {
            int position = 0;  // сдвиг к текущему месту в frameData 
            if (frameType == H264_FrameTypes.I) {
                Buffer.BlockCopy(buffer.SpecInitData, 0, frameData, position, buffer.SpecInitData.Length);
                position += buffer.SpecInitData.Length;
            }

            foreach (var segment in buffer.Slices) {
                Buffer.BlockCopy(segment.Data, segment.Offset, frameData, position, segment.Length);
                position += segment.Length;
            }
        }

        RawH264Frame frame;
        frame = null;
        
        switch (frameType) {
            case H264_FrameTypes.P:
                if (AwaitingKeyFrame) {
                    break;  // не добавляем P-кадры, которые получены до первого I-кадра, потому что нет SPS/PPS..
                }
                RawH264PFrame pFrame;

                pFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frameData));

                frame = PreparePFrame(pFrame);
                break;
            case H264_FrameTypes.I: {
                    RawH264IFrame iFrame;
                    
                    iFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frameData));

                    frame = PrepareIFrame(iFrame);
                    AwaitingKeyFrame = false;
                } break;
            case H264_FrameTypes.B:
                throw new System.Exception("Неверный тип КАДРА : тип кадра = B");  // не придёт..
            default:
                throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        
        if (frame != null) {
            FrameReceived(frame);
        }
    }

    public void ProcessNalUnit(byte[] data, int offset, int length, bool isFrameEnd, Guid streamId, ref long frameCounter) {
        if (data == null || length < 5 || data.Length - offset < length) {  // нам нужен как минимум байт unit type и NAL rbsp..
            return;
        }

        _headerSkip = 0;  // для не-FU-a просто запишем заголовок только begin nal..
        _addNalDelimiter = false;

        int nalType = GetNalUnitType(data, offset + 4);  // нулевой байт (в RTP) - заголовок NAL, остальные - rbsp
        int parsed;
        if (nalType == 7 || nalType == 8) {  // SPS или PPS
            // мы тут проверяем, что обработали не только тот SPS или PPS, который уже обработали ранее.. а новый..
            bool isNew = false;  // новый ли был SPS или PPS
            if (nalType == 7) {
                // SPS
                if (!ByteUtils.RegionEquals(_sps, 0, _sps == null ? 0 : _sps.Length, data, offset, length)) {  // если пришёл другой SPS
                    _sps = new byte[length];
                    Array.Copy(data, offset, _sps, 0, length);  // пересохраняем
                    isNew = true;
                }
            } else {
                // PPS
                if (!ByteUtils.RegionEquals(_pps, 0, _pps == null ? 0 : _pps.Length, data, offset, length)) {  // если пришёл другой PPS
                    _pps = new byte[length];
                    Array.Copy(data, offset, _pps, 0, length);  // пересохраняем
                    isNew = true;
                }
            }

            if (isNew && _sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0) {  // если только что пришли и SPS и PPS - добавляем их..
                if (SpecInitData == null) {  // если нет ни разу сформированного спец. заголовка в текущей GOV
                    BuildSpecInitData();  // формируем (если такую ошибку допустить, то не работает со многими типами камер, например MOBOTIX)
                } else {
                    BuildSpecInitData();
                }
            }
            return;

        } else {
            if (SpsReader.IsReady() || nalType == 24) {
                parsed = 1;  // для не - I/P NALов
                if (nalType == 5 || nalType == 1) {  // для I- и P-NALов   // здесь не проверяем offset + 5, потому что в любом случае будет, т.к. слуачей только два - nalType == 5 и nalType == 1, т.е. тогда минимальный NAL (data[offset+4] байт (без учёта RTP)) имеет размер 2 байта..
                    parsed = SpsReader.ParseSlice(data, offset + 4, ref _frameBuffer.NalSliceType, ref _parsedNalCount);  // внутри уже проверяется, что минимальный из этой пачки дадут NAL имел больше чем один байт
                    _headerSkip = 0;
                } else {
                    switch (nalType) {
                        case 6: {  // SEI
                                return;  // нахер нам эта SEI..
                            }
                        case 0:  // unspecified..
                        case 2:
                        case 3:
                        case 4:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                        case 20: 
                        case 21:
                        case 22:
                        case 23:
                            Logger.Warning("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                            return;
                        default: break;
                    }

                    if (nalType == 28) {  // 28 - код NAL_UNIT_TYPE для Fragmentation Units A (FU-A)
                        if (data.Length - offset < 6) {
                            return;  // нам нужен байт FU индикатора (умён так, без нуля в начале) или FU заголовока rbsp..
                        }
                        if ((data[offset + 5] & 0x80) == 0x80) {
                            // S=1 - 1й фрагмент фрейма
                            parsed = SpsReader.ParseSlice(data, offset + 5, ref _frameBuffer.NalSliceType, ref _parsedNalCount);  // внутри уже проверяется, что минимальный из этой пачки дадут NAL имел больше чем один байт
                            _headerSkip = 5;
                            // воссоздаём обычный NAL_UNIT_TYPE_HEADER (чтобы было так, как будто без FU-A пришёл NALsliceType)
                            // сначала записыем секцию FU-индикатора (первые три бит)
                            data[offset + 5] = (byte)((data[offset + 4] & 224) + (data[offset + 5] & 31));  // формируем 1й NAL-байт нового NAL-юнита из отброшенных 3х бит FU-заголовка и 5 бит NAL-заголовка
                            _addNalDelimiter = true;  // устанавливаем флаг, котоырй говорит о том, что нужно НАЛ-разделитель перед собственно NAL_UNIT_TYPE_HEADER записать..потом сдвигом точки отчсёта пропуска байтов в начале - отбрасываем FU-протокольные байты..
                        } else if ((data[offset + 5] & 64) == 64) {
                            // E=1 - конец фрейма
                            _headerSkip = 6;
                        } else {
                            _headerSkip = 6;
                        }
                    } else {
                        if (nalType == 24) {  // 24 - код NAL_UNIT_TYPE для Single-time aggregation packets
                            int position = offset + 5;  // для STAP-A (BYTE type_STAP_A[1 байт] + { AGG_DataLength[2 байта] + AGG_NAL_Content[AGG_DataLength байт] })
                            while (position + 2 <= offset + length) {
                                ushort unitLength = (ushort)(data[position + 1] | data[position] << 8);  // не Convert.ToUInt16 (byte) потому что перемножется на 256 + число.. и будет overflow..
                                position += 2;
                                
                                if (unitLength > offset + length - position) {
                                    break;  // излишек байт..
                                }

                                byte[] unit = new byte[unitLength + 4];  // ..надо будет также добавить 4 байта - НАЛ-разделитель (0x00 0x00 0x00 0x01) - в начале..мы его позже добавим..
                                unit[3] = 0x01;  // предыдущие байты были равны 0x00
                                Buffer.BlockCopy(data, position, unit, 4, unitLength);
                                
                                ProcessNalUnit(unit, 0, unit.Length, isFrameEnd && position + unitLength + 2 > offset + length, streamId, ref frameCounter);
                                position += unitLength;
                            }
                            return;

                        }

                        if (nalType == 29) {  // 29 - код NAL_UNIT_TYPE для FU-B
                            // мы точно такие же FU-A как ..
                            if (data.Length - offset < 8) {
                                return;  // нам нужен байт FU индикатора (умён так, без нуля в начале) или FU заголовока rbsp..
                            }
                            if ((data[offset + 5] & 0x80) == 0x80) {
                                // S=1 - 1й фрагмент фрейма
                                data[offset + 7] = (byte)((data[offset + 4] & 224) + (data[offset + 5] & 31));  // формируем 1й NAL-байт нового NAL-юнита из отброшенных 3х бит FU-заголовка и 5 бит NAL-заголовка
                                parsed = SpsReader.ParseSlice(data, offset + 7, ref _frameBuffer.NalSliceType, ref _parsedNalCount);  // внутри уже проверяется, что минимальный из этой пачки дадут NAL имел больше чем один байт
                                _addNalDelimiter = true;  // устанавливаем флаг, котоырй говорит о том, что нужно НАЛ-разделитель перед собственно NAL_UNIT_TYPE_HEADER записать..потом сдвигом точки отчсёта пропуска байтов в начале - отбрасываем FU-протокольные байты..
                                _headerSkip = 7;
                            } else if ((data[offset + 5] & 64) == 64) {
                                // E=1 - конец фрейма
                                _headerSkip = 8;
                            } else {
                                _headerSkip = 8;
                            }

                        } else if (nalType == 25) {  // 25 - код NAL_UNIT_TYPE для STAB-B..тут мы тоже делаем аналогично Single-time aggregation packets..просто присутствует DON
                            int position = offset + 7;  // для STAP-B (BYTE type_STAP_B[1 байт] + BYTE DON[2 байта] + { AGG_DataLength[2 байта] + AGG_NAL_Content[AGG_DataLength байт] })
                            while (position + 2 <= offset + length) {
                                ushort unitLength = (ushort)(data[position + 1] | data[position] << 8);  // не Convert.ToUInt16 (byte) потому что перемножется на 256 + число.. и будет overflow..
                                position += 2;

                                if (unitLength > offset + length - position) {
                                    break;  // излишек байт..
                                }

                                byte[] unit = new byte[unitLength + 4];  // ..надо будет также добавить 4 байта - НАЛ-разделитель (0x00 0x00 0x00 0x01) - в начале..мы его позже добавим..
                                unit[3] = 0x01;  // предыдущие байты были равны 0x00
                                Buffer.BlockCopy(data, position, unit, 4, unitLength);
                                
                                ProcessNalUnit(unit, 0, unit.Length, isFrameEnd && position + unitLength + 2 > offset + length, streamId, ref frameCounter);
                                position += unitLength;
                            }
                            return;
                        }
                    }
                }
            } else {
                return;  // не добавляем P и B кадры, которые идут до I- кадра, потому что не сможем собрать фрейм из NALов и в GOV они быть в таком случае не могут..
            }
        }
        
        if (_addNalDelimiter) {  // если нужно добавть НАЛ-разделитель (0x00 0x00 0x00 0x01)
            _frameBuffer.Slices.Add(new ByteUtils.NalSegment(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
        }

        _frameBuffer.Slices.Add(new ByteUtils.NalSegment(data, offset + _headerSkip, length - _headerSkip));  // начине сдвигом 
        _nalCount = _parsedNalCount;  // к-во NAL-ов в текущем фрейме

        if (isFrameEnd) {  // если это конец фрейма
            try {
                EmitFrame(_frameBuffer, streamId, ref frameCounter);
            } finally {
                _frameBuffer.Slices.Clear();
            }
        }

        return;
    }
    
    public void Flush(Guid streamId, ref long frameCounter) {
        if (_frameBuffer.Slices.Count < 1 || _frameBuffer.SpecInitData == null) {
            return;
        }
        EmitFrame(_frameBuffer, streamId, ref frameCounter);
        _frameBuffer.Slices.Clear();
    }
    
    protected RawH264IFrame PrepareIFrame(RawH264IFrame frame) {
        GopFrameCount = 0L;
        frame.SpecInitData = SpecInitData;
        return frame;
    }
    
    protected RawH264PFrame PreparePFrame(RawH264PFrame frame) {
        if (++GopFrameCount > CameraSettings.MaxGovSize) {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }
    
    public class FrameBuffer {  // мы не используем b[c]=0x00, b[c+1]=0x00, b[c+2]=0x03, b[c+3] - деэмулированный (после удаления вторых байтов) !!!
        public byte[] SpecInitData;
        public List<ByteUtils.NalSegment> Slices = new List<ByteUtils.NalSegment>();  // все NALы
        public int NalSliceType = -1;  // NAL_slice_type последнего NAL в NAL_UNIT_MULTI (?типа для всего буфера кадра, который может быть в формате NAL_UNIT_MULTI (FU-A или "obsolete" или "unspecified"))
        
        public FrameBuffer() {
        }
        
        public FrameBuffer(byte[] specInitData) {
            SpecInitData = specInitData;
        }
    }
}
