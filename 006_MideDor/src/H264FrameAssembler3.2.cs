using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using System;
using System.Collections.Generic;

/// <summary>
/// Базовый класс для декодеров H-264
/// </summary>
public class H264FrameAssembler3
{
  public class FrameBuffer
  {
    public byte[] SpecInitData;
    public List<ByteArrayUtils.NalSegment> NalSegments = new List<ByteArrayUtils.NalSegment>();
    public Int32 NALsliceType = -1;

    public FrameBuffer()
    {
    }

    public FrameBuffer(byte[] specInitData)
    {
      SpecInitData = specInitData;
    }
  }

  protected IBytesMemoryManager memoryManager;
  public FrameHandler FrameReceived;
  protected byte[] SpecInitData;
  protected Gardalor.Frames.RawFrame[] FramePool;
  protected long FirstTimestamp;
  protected long LastTimestamp;
  protected long ReceivedBytes;
  protected long GovFrameCount;
  private int previousFrameNum;
  private byte[] sps;
  private byte[] pps;
  private int payloadOffset;
  private bool prependStartCode;
  private int frameNum;

  /// <summary>
  /// возвращает массив массивов с потоками NAL
  /// каждый элемент начинается с заголовка 0x00000001
  /// </summary>
  /// <param name="buffer"></param>
  /// <returns></returns>
  public static List<byte[]> SplitAnnexBUnits(byte[] buffer)
  {
    byte[] frameHeader = { 0, 0, 1 };
    List<byte[]> ret = new List<byte[]>(4);
    if (buffer == null || frameHeader == null || buffer.Length < 1 || frameHeader.Length < 1)
    { return ret; }

    int current = ByteArrayUtils.IndexOfSequence(buffer, frameHeader, 0, buffer.Length);
    while (current >= 0)
    {
      if (current + frameHeader.Length > buffer.Length) break;

      int next = ByteArrayUtils.IndexOfSequence(buffer, frameHeader, current + frameHeader.Length,
        buffer.Length - current - frameHeader.Length);

      // следующее сообщение не найдено - выделаем все что есть
      if (next > 0)
      {
        // The extra leading zero turns each 00 00 01 into a four-byte 00 00 00 01 prefix. Each
        // chunk runs up to the next 00 00 01 match.
        byte[] res = new byte[next - current + 1];
        res[0] = 0;
        System.Buffer.BlockCopy(buffer, current, res, 1, res.Length - 1);

        ret.Add(res);
      }
      else
      {
        byte[] res = new byte[buffer.Length - current + 1];
        res[0] = 0;
        System.Buffer.BlockCopy(buffer, current, res, 1, res.Length - 1);

        ret.Add(res);
      }

      current = next;
    }
    return ret;

  }

  public delegate void FrameHandler(RawH264Frame _frame);

  protected bool WaitingForKeyFrame = true;

  protected SliceHeaderParser SliceParserState = new SliceHeaderParser();
  protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();


  /// <summary>
  /// кадр, который редактируем
  /// </summary>
  private FrameBuffer currentFrame = new FrameBuffer();

  public H264FrameAssembler3()
  {
    // Sixteen megabytes and half a megabyte are passed to the memory manager that backs emitted
    // frames.
    memoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216, 524288);
    FramePool = new Gardalor.Frames.RawFrame[512];
  }
  public void Reset()
  {
    // After a reset, output resumes only with the next I-frame, and slices wait for fresh
    // parameter sets. ParameterSetParser is kept.
    WaitingForKeyFrame = true;
    sps = null;
    pps = null;
    SpecInitData = null;
    SliceParserState = new SliceHeaderParser();
    currentFrame.NalSegments.Clear();
  }

  protected int GetNalType(byte[] nalUnit, int startBytesLength)
  {
    return nalUnit[startBytesLength] & 0x1F;
  }

  private void BuildSpecInitData()
  {
    var newBuffTemp = new byte[sps.Length + pps.Length];
    Buffer.BlockCopy(this.sps, 0, newBuffTemp, 0, sps.Length);
    Buffer.BlockCopy(this.pps, 0, newBuffTemp, sps.Length, pps.Length);

    // The combined set is adopted only if it parses. A failed parse keeps the previous
    // SpecInitData while sps/pps already hold the new bytes.
    if (ParameterSetParser.ParseParameterSets(newBuffTemp) == 0)
    {
      this.SpecInitData = newBuffTemp;
      currentFrame.SpecInitData = SpecInitData;
      SliceParserState.ParseParameterSets(this.SpecInitData);
    }
  }


  protected void EmitFrame(FrameBuffer sample, Guid ioSessionId, ref long eosCounter)
  {
    if (sample.NALsliceType == -1)
    {
      Logger.Warn("frameBuffer.NALsliceType == -1");
      return;
    }
    if (sample.SpecInitData == null)
    {
      Logger.Warn("frameBuffer.SpecInitData == null");
      return;
    }


    // определение типа сообщения
    H264_FrameTypes nalUnitType = SliceHeaderParser.ToFrameType(sample.NALsliceType);

    // рассчет общей длинны
    int hs = 0;
    // I-frames are prefixed with the SPS+PPS bytes so each key frame can be decoded on its own.
    // P-frames carry only slice data.
    if (nalUnitType == H264_FrameTypes.I_FRAME)
    {
      hs += sample.SpecInitData.Length;
    }
    foreach (var nalElem in sample.NalSegments)
    {
      hs += nalElem.Length;
    }

    var newH264Frame = new byte[hs];

    // I frame
    int alloffset = 0;
    if (nalUnitType == H264_FrameTypes.I_FRAME)
    {
      System.Buffer.BlockCopy(sample.SpecInitData, 0, newH264Frame, alloffset, sample.SpecInitData.Length);
      alloffset += sample.SpecInitData.Length;
    }

    foreach (var nalElem in sample.NalSegments)
    {
      System.Buffer.BlockCopy(nalElem.Bytes, nalElem.Offset,
        newH264Frame, alloffset, nalElem.Length);
      alloffset += nalElem.Length;
    }

    RawH264Frame frame = null;
    switch (nalUnitType)
    {
      case H264_FrameTypes.P_FRAME:
        // P-frames before the first I-frame are discarded because they cannot be decoded without a
        // reference.
        if (!WaitingForKeyFrame)
        {
          RawH264PFrame frame_11 = new RawH264PFrame(memoryManager.CreateReferencedBytesFrom(newH264Frame));
          frame = CheckGovLength(frame_11);
        }
        break;
      case H264_FrameTypes.I_FRAME:
        RawH264IFrame frame_10 = new RawH264IFrame(memoryManager.CreateReferencedBytesFrom(newH264Frame));
        frame = AttachSpecInitData(frame_10);

        WaitingForKeyFrame = false;
        break;
      case H264_FrameTypes.B_FRAME:
        throw new Exception("Неверный тип КАДРА : тип кадра = B");
      default:
        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
    }

    if (frame != null)
      FrameReceived(frame);

  }

  public void ProcessNalUnit(byte[] bytes, int bytesOffset, int bytesCount, bool syncPoint, Guid ioSessionId, ref long eosCounter)
  {
    // Rejects units too short to hold a start code and header, and ranges that run past the array.
    if (bytes == null || bytesCount < 5 || bytes.Length - bytesOffset < bytesCount) return;

    payloadOffset = 0;
    prependStartCode = false;

    // The NAL header byte sits after a four-byte start code, so bytesCount must be at least 5.
    int type = GetNalType(bytes, bytesOffset + 4);

    // sps pps для потоковых кадров
    if (type == 7 || type == 8)  // sps and pps
    {
      // сбор sps и pps. Последовательно в таком порядке приходить они всегда не могут.
      // буфер пересохраняется в любом случае, так как параметры могут меняться
      bool parametersChanged = false;

      if (type == 7)
      {
        // The stored SPS and everything built from it are replaced only when the bytes differ, so
        // repeated identical parameter sets cost nothing.
        if (!ByteArrayUtils.RegionEquals(sps,
          0, sps == null ? 0 : sps.Length,
          bytes, bytesOffset, bytesCount))
        {
          sps = new byte[bytesCount];
          Array.Copy(bytes, bytesOffset, sps, 0, bytesCount);
          parametersChanged = true;
        }
      }
      else
      {
        if (!ByteArrayUtils.RegionEquals(pps,
          0, pps == null ? 0 : pps.Length,
          bytes, bytesOffset, bytesCount))
        {
          pps = new byte[bytesCount];
          Array.Copy(bytes, bytesOffset, pps, 0, bytesCount);
          parametersChanged = true;
        }
      }

      // сборка полного набора параметров
      if (parametersChanged)
        if (sps != null && pps != null &&
          sps.Length != 0 && pps.Length != 0)
        {
          // все байты приняты
          // здесь всегда нужно записывать полный сет
          if (SpecInitData == null)
          {
            // первый сет данных
            BuildSpecInitData();
          }
          else
          {
            BuildSpecInitData();
          }
        }
      return;
    }

    // Slices are ignored until both SPS and PPS have been parsed, because slice headers cannot be
    // read without them.
    if (!SliceParserState.IsReady() && type != 24 && type != 25)
      return;
    // слежение за типом

    int sliceType = 1;

    // тут собираем какой тип кадра пришел
    if (type == 5 || type == 1)
    {
      sliceType = SliceParserState.ParseSliceHeader(bytes, bytesOffset + 4,
        ref currentFrame.NALsliceType,
        ref frameNum);
      payloadOffset = 0;
    }
    else if (type == 6) // сэй - пропускаем
    { return; }
    else if (type == 0 || type == 2 || type == 3 || type == 4 || (type >= 9 && type <= 23))
    {

      Logger.Warn("H.264 Предупреждение: пришел NalUnit с типом = " + type);
      return;
    }
    else if (type == 28) // fragment unit A / Separate NALU
    {
      if (bytesCount < 6) // 1 type, 1 data, 1+ byte for Nal head and size
      { return; }

      if ((bytes[bytesOffset + 5] & 128) == 128)
      {// S 
        sliceType = SliceParserState.ParseSliceHeader(bytes, bytesOffset + 5,
          ref currentFrame.NALsliceType,
          ref frameNum);
        // Skips the four-byte start code and the FU indicator, keeping the rebuilt header byte at
        // bytesOffset + 5.
        payloadOffset = 5; // 00 00 00 01 XX ||| 20
        // Rebuilds the NAL header in place over the FU header byte: forbidden and NRI bits from
        // the FU indicator plus the type bits from the FU header. The payload then starts at
        // offset 5, so the rebuilt byte is emitted as the first byte of the unit. This writes into
        // the caller's buffer.
        bytes[bytesOffset + 5] = (byte)((bytes[bytesOffset + 4] & 0xE0) + (bytes[bytesOffset + 5] & 0x1F));
        prependStartCode = true;
      }
      else if ((bytes[bytesOffset + 5] & 64) == 64)
      {// E 
        // Middle and end fragments drop start code, FU indicator and FU header, so only raw slice
        // data is appended to the unit begun by the start fragment.
        payloadOffset = 6;
      }
      else
      {
        payloadOffset = 6;
      }
    }
    else if (type == 24) // SPS IDR, PPS--- STAP A
    {
      // Input is expected to carry a four-byte start code. Offset 4 is the STAP-A indicator, and
      // each unit follows as a big-endian 16-bit length plus data.
      Int32 offset = bytesOffset + 5; // пропускаем нал и заголовок агрегации
                                      // длинну перепрыгиваем
      while (offset + 1 < bytesOffset + bytesCount)
      {
        // The length is big-endian: bytes 0x01 0x2C give 300.
        UInt16 unitLen = (ushort)(bytes[offset + 1] | (bytes[offset] << 8));
        offset += 2;
        // A unit whose length runs past the packet ends parsing, and the rest of the packet is
        // dropped.
        if (offset + unitLen > bytesOffset + bytesCount) break;

        // Each unit is rebuilt with a 00 00 00 01 prefix so the recursive call sees the same
        // layout as a plain unit.
        byte[] tmpaggrunit = new byte[unitLen + 4];
        tmpaggrunit[3] = 1;

        System.Buffer.BlockCopy(bytes, offset, tmpaggrunit, 4, unitLen); // копируем юнит без длинны
        ProcessNalUnit(tmpaggrunit, 0, tmpaggrunit.Length, syncPoint, ioSessionId, ref eosCounter);

        offset += unitLen;
      }
      return;
    }
    else if (type == 29) // fragment unit B
    {

      if (bytesCount < 8) // 1 type, 1 data, 1+ byte for Nal head and size
      { return; }

      if ((bytes[bytesOffset + 5] & 128) == 128)
      {// S 
        // For FU-B the rebuilt header goes over the second DON byte, because payload starts at
        // offset 7 after both DON bytes. The FU header at bytesOffset + 5 stays unchanged and is
        // dropped.
        bytes[bytesOffset + 7] = (byte)((bytes[bytesOffset + 4] & 0xE0) + (bytes[bytesOffset + 5] & 0x1F));
        sliceType = SliceParserState.ParseSliceHeader(bytes, bytesOffset + 7,
          ref currentFrame.NALsliceType,
          ref frameNum);
        prependStartCode = true;
        payloadOffset = 7; // 00 00 00 01 XX ||| 20
      }
      else if ((bytes[bytesOffset + 5] & 64) == 64)
      {// E 
        // FU-B middle and end fragments likewise skip the four-byte prefix, indicator, FU
        // header and DON, leaving raw slice data.
        payloadOffset = 8;
      }
      else
      {
        payloadOffset = 8;
      }
    }
    else if (type == 25)
    {
      // STAP-B carries two DON bytes after the indicator, so the first length field sits at offset
      // 7.
      Int32 offset = bytesOffset + 7; // пропускаем нал и заголовок агрегации + DON two bytes
                                      // длинну перепрыгиваем
      while (offset + 1 < bytesOffset + bytesCount)
      {
        UInt16 unitLen = (ushort)(bytes[offset + 1] | (bytes[offset] << 8));
        offset += 2;
        if (offset + unitLen > bytesOffset + bytesCount) break;

        byte[] tmpaggrunit = new byte[unitLen + 4];
        tmpaggrunit[3] = 1;

        System.Buffer.BlockCopy(bytes, offset, tmpaggrunit, 4, unitLen); // копируем юнит без длинны
        ProcessNalUnit(tmpaggrunit, 0, tmpaggrunit.Length, syncPoint, ioSessionId, ref eosCounter);

        offset += unitLen;
      }
      return;
    }


    if (prependStartCode)
    {
      // добавим начало потока
      this.currentFrame.NalSegments.Add(new ByteArrayUtils.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
    }
    // общая строка
    this.currentFrame.NalSegments.Add(new ByteArrayUtils.NalSegment(
      bytes, bytesOffset + payloadOffset, bytesCount - payloadOffset));

    previousFrameNum = frameNum;

    // end of slice
    if (syncPoint)
    {
      // формирование кадра и отправка его наверх
      EmitFrame(this.currentFrame, ioSessionId, ref eosCounter);

      currentFrame.NalSegments.Clear();
    }
  }

  /// <summary>
  /// исключительная ситуация формирования кадра
  /// </summary>
  /// <param name="sessionId"></param>
  /// <param name="eosCounter"></param>
  public void FlushFrame(Guid sessionId, ref long eosCounter)
  {
    // Does nothing when there is no pending data or no parameter set yet.
    if (this.currentFrame.NalSegments.Count < 1 ||
        currentFrame.SpecInitData == null)
      return;

    // формируем новый кадр
    EmitFrame(this.currentFrame, sessionId, ref eosCounter);

    currentFrame.NalSegments.Clear();
  }

  protected RawH264IFrame AttachSpecInitData(RawH264IFrame frame)
  {
    // Each key frame restarts the GOV length count.
    GovFrameCount = 0;
    frame.SpecInitData = SpecInitData;
    return frame;
  }

  protected RawH264PFrame CheckGovLength(RawH264PFrame frame)
  {
    // GovFrameCount counts P-frames since the last I-frame. The throw happens inside EmitFrame,
    // and the segments of that frame are not cleared.
    if ((++GovFrameCount) > H264Limits.MaxGovLength)
    {
      throw new ApplicationException(
        "Слишком большой размер GOV (более " + H264Limits.MaxGovLength + "), " +
        "уменьшите размер GOV в настройке камеры.");
    }

    return frame;
  }

}
