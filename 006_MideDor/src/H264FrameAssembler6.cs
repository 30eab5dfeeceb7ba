using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Basic.Parsing.ContentLevel.H264;

// класс для обработки потока передачи данных H.264 и выделения отдельных кадров
public class H264FrameAssembler6
{
  protected Gardalor.IBytesMemoryManager memoryManager; // менеджер памяти для хранения видеоданных
  // событие отправки распарсенного кадра
  public H264FrameAssembler6.RawFrameCallback FrameReceived;
  protected Byte[] specInitData; // данные для формирования заголовка I-фрейма
  protected Gardalor.Frames.RawFrame[] frameSlots; // конечные распарсенные кадры
  protected long ClockOffset; // абсолютная метка времени распарсенного кадра
  protected long prevFrameLoadPos; // указатель загрузки предыдущего кадра потока
  protected long keyFrameLoadPos; // указатель загрузки начала I-фрейма
  protected long GovCounter; // размер GOV, количество P-фреймов
  private int lastNalUnitPos; // последняя позиция начала NAL unit
  private int sliceType; // тип кадра NAL Unit (1 = p-frame, 5 = I-frame) 
  private Byte[] spsData; // видеопоследовательность SPS кадра
  private Byte[] ppsData; // видеопоследовательность PPS кадра
  private int skipBytes; // количество исключенных байтов у NAL unit
  private bool needStartCode; // true - если перед NAL unit нужно добавить стартовый код 00 00 00 01
  private int nalUnitPos; // pos - позиция начала NAL unit
  public static List<Byte[]> SplitNalUnits(byte[] b)
  {
    byte[] c = new byte[3] {
      0,
      0,
      1
    };
    List<Byte[]> e = new List<Byte[]>(4);
    if (b == null || c == null || b.Length < 1 || c.Length < 1)
    {
      return e;
    }
    int f = ByteSearch.IndexOf2(b, c, 0, b.Length); // buffer.IndexOf(seq)
    int m;
    while (f >= 0)
    {
      if (f + c.Length > b.Length) // если конец потока
      {
        break;
      }
      // The search for the next 00 00 01 begins after the current one, and its length is limited
      // to the bytes that remain.
      m = ByteSearch.IndexOf2(b, c, f + c.Length, (b.Length - f) - c.Length); // buffer.IndexOf(seq,pos+1)
      if (m > 0) // если следующий сегмент найден
      {
        // Each piece gets one leading 0 in front of the 3-byte marker found, which turns it into a
        // 4-byte start code; a piece runs up to the next marker.
        byte[] p = new byte[m - f + 1];
        p[0] = 0; // записываем смещение для сегмента
        System.Buffer.BlockCopy(b, f, p, 1, p.Length - 1); // копируем сегмент (индекс, индекс, колич.байт)
        e.Add(p);
      }
      else // если сегмент последний
      {
        byte[] s = new byte[(b.Length - f) + 1];
        s[0] = 0; // записываем смещение для сегмента
        System.Buffer.BlockCopy(b, f, s, 1, s.Length - 1); // копируем сегмент (индекс, индекс, колич.байт)
        e.Add(s);
      }
      f = m;
    }
    return e;
  }
  protected bool AwaitingKeyFrame = true; // для запрета отправки P-фреймов до получения I-фрейма
  protected SliceHeaderParser nalParser = new SliceHeaderParser(); // разбор заголовков NAL unit
  protected SliceHeaderParser specParser = new SliceHeaderParser(); // проверка SPS и PPS
  private H264FrameAssembler6.PendingFrame pendingFrame = new H264FrameAssembler6.PendingFrame(); // текущий собираемый кадр
  public H264FrameAssembler6()
  {
    // Frame bytes are copied into memory from this manager by CreateReferencedBytesFrom when a
    // frame is emitted.
    memoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(0x1000000, 0x80000); // фабрика создаем менеджер памяти и выделяем память 0x80000 блоками
    frameSlots = new Gardalor.Frames.RawFrame[512];
  }
  public void Reset()
  {
    AwaitingKeyFrame = true; // для запрета отправки P-фреймов до получения I-фрейма
    spsData = null; // видеопоследовательность SPS кадра
    ppsData = null; // видеопоследовательность PPS кадра
    specInitData = null; // данные для формирования заголовка I-фрейма
    // nalParser is replaced and the pending frame's segments and SliceType are cleared; specParser
    // is kept.
    nalParser = new SliceHeaderParser();
    pendingFrame.Segments.Clear();
    pendingFrame.SliceType = -1;
  }
  protected int GetNalType(byte[] b, int c)
  {
    return b[c] & 0x1f; // выделяем тип кадра NAL Unit (1 = p-frame, 5 = I-frame) [0...4 первые 5 бит]
  }
  private void BuildSpecInitData()
  {
    // The header is always SPS followed by PPS, each keeping its own start code as stored by
    // ProcessNalUnit.
    byte[] b = new byte[(spsData.Length + ppsData.Length)];
    System.Buffer.BlockCopy(spsData, 0, b, 0, spsData.Length);
    System.Buffer.BlockCopy(ppsData, 0, b, spsData.Length, ppsData.Length); // заголовок в следующем порядке: sps_data,pps_data
    // A result of 0 from specParser is required; otherwise the old specInitData stays in use.
    if (specParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(b) == 0) // размер видеопоследовательности(sequence) OK
    {
      specInitData = b; // запоминаем комплект заголовка I-фрейма
      pendingFrame.SpecInitData = specInitData; // запоминаем видеопоследовательность(sequence) в структуре
      nalParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(specInitData); // записываем комплект заголовка I-фрейма
    }
  }
  protected void EmitFrame(H264FrameAssembler6.PendingFrame b, Guid c, ref long e)
  {
    if (b.SliceType == -1) // если тип кадра не определен
    {
      Logger.Log("frameBuffer.NALsliceType == -1");
      return;
    }
    if (b.SpecInitData == null) // если в видеопоследовательность пустая
    {
      Logger.Log("frameBuffer.SpecInitData == null");
      return;
    }
    H264_FrameTypes f = SliceHeaderParser.ToFrameType(b.SliceType); // получаем тип кадра из framebuffer
    int m = 0;
    // Only I-frames get the SPS/PPS header in front, so a decoder can start at any key frame.
    if (f == H264_FrameTypes.IFrame) // тип кадра - I-Frame
    {
      m = m + b.SpecInitData.Length; // заголовок
    }
    // вычисляем полный массив видеокадра
    foreach (ByteSearch.ByteSegment by in b.Segments)
    {
      m = m + by._3Bm9LWcckCNLB2SRyyIqGo8Twxc; // данные NAL unit
    }
    byte[] p = null; // объединенный массив в кадр
    p = new byte[m];
    int y = 0;
    if (f == H264_FrameTypes.IFrame) // тип кадра - I-Frame
    {
      System.Buffer.BlockCopy(b.SpecInitData, 0, p, y, b.SpecInitData.Length); // формируем заголовок для I-Frame
      y = y + b.SpecInitData.Length; // смещаемся на длинну заголовка
    }
    foreach (ByteSearch.ByteSegment by in b.Segments)
    {
      System.Buffer.BlockCopy(by._YZUBn4S0DM4OZ6wkyQml7DAkbDd, by._e4cH66Dq9j5XKIJ3eUu5vDotU5g, p, y, by._3Bm9LWcckCNLB2SRyyIqGo8Twxc); // формируем видеокадр [...data...]
      y = y + by._3Bm9LWcckCNLB2SRyyIqGo8Twxc; // смещаемся на длинну NAL unit
    }
    Gardalor.Frames.Video.RawH264Frame s = null;
    switch (f)
    {
      case H264_FrameTypes.PFrame:
        // P-frames that arrive before the first I-frame, or after Reset, are dropped because they
        // cannot be decoded.
        if (!this.AwaitingKeyFrame) // I-фрейм уже был получен
        {
          Gardalor.Frames.Video.RawH264PFrame ev = new Gardalor.Frames.Video.RawH264PFrame(memoryManager.CreateReferencedBytesFrom(p));
          s = CountGovFrame(ev); // P-Frame
        }
        break;
      case H264_FrameTypes.IFrame:
        Gardalor.Frames.Video.RawH264IFrame gd = new Gardalor.Frames.Video.RawH264IFrame(memoryManager.CreateReferencedBytesFrom(p));
        s = PrepareKeyFrame(gd); // I-Frame
        AwaitingKeyFrame = false;
        break;
      case H264_FrameTypes.BFrame:
        throw new Exception("Неверный тип КАДРА : тип кадра = B");
      default:
        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
    }
    if (s != null)
    {
      FrameReceived(s); // отправляем распарсенный кадр
    }
  }
  public void ProcessNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
  {
    // Input is expected as a 4-byte start code followed by the NAL header, so the header byte is
    // read at c + 4 and anything shorter than 5 bytes carries no type.
    if (b == null || e < 5 || (b.Length - c) < e) // если данных нет или меньше 5 байт или размер набора данных меньше чем e
    {
      return; // не распознанный кадр
    }
    skipBytes = 0; // обнулить счетчик исключенных байт
    needStartCode = false; // обнулить флаг добавления стартового кода
    int s = GetNalType(b, c + 4); // смещение для заголовка на 4 байта и получаем тип кадра NAL Unit
    int t = 0; // текущая позиция обработки NAL Unit
    if (s == 7 || s == 8) // Если нашли SPS или PPS
    {
      bool x = false; // если SPS или PPS изменились - то выключаем сбор P и B кадров до появления I-кадра
      if (s == 7) // если найден SPS
      {
        if (!ByteSearch.RangeEquals(spsData, 0, (spsData == null ? 0 : spsData.Length), b, c, e)) // проверяем на не равность заголовков SPS
        {
          spsData = new byte[e];
          Array.Copy(b, c, spsData, 0, e); // копия заголовка SPS
          x = true; // если SPS или PPS изменились
        }
      }
      else // если найден PPS
      {
        if (!ByteSearch.RangeEquals(ppsData, 0, (ppsData == null ? 0 : ppsData.Length), b, c, e)) // проверяем на не равность заголовков PPS
        {
          ppsData = new byte[e];
          Array.Copy(b, c, ppsData, 0, e); // копия заголовка PPS
          x = true; // если SPS или PPS изменились
        }
      }
      // specInitData is rebuilt only once both SPS and PPS are known and one of them has just
      // changed; an identical repeat leaves it alone.
      if (x && spsData != null && ppsData != null && spsData.Length > 0 && ppsData.Length > 0)
      {
        if (specInitData == null)
        {
          BuildSpecInitData(); // формируем NAL unit заголовок I-кадра из SPS и PPS
          return;
        }
        BuildSpecInitData(); // формируем NAL unit заголовок I-кадра из SPS и PPS
      }
      return; // не распознанный кадр
    }
    // Slices are ignored until nalParser has accepted a parameter set, so data before the first
    // valid SPS and PPS never enters the pending frame.
    if (!nalParser._CcUAIluhYRS0RSlkR1mnyiXARhP()) // если данные из SPS и PPS еще не получены
    {
      return;
    }
    t = 1; // смещение обработки NAL unit по умолчанию
    if (s == 5 || s == 1) // если фрейм I или P кадр
    {
      // skipBytes stays 0 for single NAL units, so the original start code is kept in the segment.
      t = nalParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 4, ref pendingFrame.SliceType, ref nalUnitPos);
      skipBytes = 0; // обнулить счетчик исключенных байт
    }
    else if (s == 6) // маркер NAL  0000 0001 06 05 - доп.информация
    {
      return; // не распознанный кадр 
    }
    else if (s == 0 || s == 2 || s == 3 || s == 4 || (s >= 9 && s <= 23)) // 0 - нераспознанный кадр, 2 - группа разделов данных типа A, 3 - группа разделов данных типа B, 4 - группа разделов данных типа C, 9 - разделитель группы кадров, 10 - конец последовательности, 11 - конец потока, 12 - заполнитель данных, 13 - настройки последовательности, 14 - настройки изображения, 15-18 - Зарезервированные для расширения, 19 - часть неперспективного изображения, 20 - часть спец. изображения, 21-23 - Зарезервированные для расширения
    {
      Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + s);
      return;
    }
    else if (s == 28) // тип NAL unit == 28 ( FU-A )
    {
      // проверить находится ли заголовок и тип NAL unit до b[c+5]
      if ((b.Length - c) < 6)
      {
        return; // недостаточно данных
      }
      if ((b[c + 5] & 0x80) == 0x80) // start bit = 1
      {
        t = nalParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 5, ref pendingFrame.SliceType, ref nalUnitPos); // находится значение типа кадра
        // Skipping 5 bytes drops the 4-byte start code and the FU indicator, so the segment begins
        // at the rebuilt header at c + 5; needStartCode then puts a fresh 00 00 00 01 in front.
        skipBytes = 5; // пропускаем стартовый код и FU-индикатор
        // For an FU-A start fragment the FU header byte is overwritten in place with the rebuilt
        // NAL header (F and NRI bits from the FU indicator, type from the FU header), which
        // changes the caller's buffer.
        b[c + 5] = (byte)((b[c + 4] & 0xe0) + (b[c + 5] & 0x1f)); // восстановить первый байт, установить в NAL unit
        needStartCode = true;
      }
      else if ((b[c + 5] & 0x40) == 0x40) // end bit = 1
      {
        // Middle and end fragments drop the start code, the FU indicator and the FU header, so
        // only payload bytes are appended after the rebuilt header.
        skipBytes = 6;
      }
      else // если не нашли в начале и середине NAL unit - обрезаем байты до метки 0000 0001 - очень важно
      {
        skipBytes = 6; // количество байт в NAL unit которые не входят в данные H.264
      }
    }
    else if (s == 24) // тип NAL unit == 24 (STAP-A). Normal STAP - single-time
    {
      int y = c + 5; // смещение в массиве NAL unit
      while (y + 1 < (c + e))
      {
        // Aggregated units carry a 2-byte big-endian size before each NAL unit; for example bytes
        // 00 1A give 26 bytes.
        ushort @as = (ushort)((b[y + 1] | b[y] << 8)); // xx xx length
        y = y + 2;
        // A size that runs past the end of the packet stops the loop, so units already split off
        // are kept and the damaged tail is dropped.
        if (y + @as > (c + e))
        {
          break; // некорректная длина
        }
        // Each aggregated unit is given a 4-byte start code (the first three bytes stay zero), so
        // the recursive call sees the same layout as a normal packet.
        byte[] by = new byte[@as + 4]; // 00 00 00 01 NAL_Unit
        by[3] = 0x01;
        Buffer.BlockCopy(b, y, by, 4, (int)@as);
        // Inner units never emit the pending frame themselves; the end-of-frame flag is applied
        // once after all units of the packet are collected.
        ProcessNalUnit(by, 0, by.Length, false, m, ref p); // рекурсивно отправляем разделенные NAL Unit
        y = y + @as;
      }
      if (f && pendingFrame.Segments.Count > 0)
      {
        EmitFrame(pendingFrame, m, ref p); // обрабатываем данные из фрейм буфера
        pendingFrame.Segments.Clear(); // чистим список байт для NAL unit 
      }
      return; // закончим разбор
    }
    else if (s == 29) // тип NAL unit == 29 (FU-B)
    {
      if ((b.Length - c) < 8)
      {
        return; // недостаточно данных
      }
      if ((b[c + 5] & 0x80) == 0x80) // start bit = 1
      {
        t = nalParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 7, ref pendingFrame.SliceType, ref nalUnitPos); // находится значение типа кадра
        // For FU-B the rebuilt header is written at c + 7, over the second DON byte after the FU
        // header, and skipBytes of 7 makes the segment start exactly there.
        b[c + 7] = (byte)((b[c + 4] & 0xe0) + (b[c + 5] & 0x1f)); // восстановить первый байт, установить в NAL unit
        needStartCode = true;
        skipBytes = 7; 
      }
      else if ((b[c + 5] & 0x40) == 0x40) // end bit = 1
      {
        skipBytes = 7;
      }
      else // если не нашли в начале и середине NAL unit - обрезаем байты до метки 0000 0001 - очень важно
      {
        skipBytes = 7;
      }
    }
    else if (s == 25) // тип NAL unit == 25 (STAP-B) - Single-time
    {
      // STAP-B has a 2-byte DON after the 1-byte aggregation header, so the first size field
      // starts at c + 7, not c + 5.
      int @do = c + 7;
      while (@do + 1 < (c + e))
      {
        ushort ev = (ushort)((b[@do + 1] | b[@do] << 8)); // xx xx length
        @do = @do + 2;
        if (@do + ev > (c + e))
        {
          break; // некорректная длина
        }
        byte[] gd = new byte[ev + 4]; // 00 00 00 01 NAL_Unit
        gd[3] = 0x01;
        Buffer.BlockCopy(b, @do, gd, 4, (int)ev);
        ProcessNalUnit(gd, 0, gd.Length, f && @do + ev + 2 > c + e, m, ref p); // рекурсивно отправляем разделенные NAL Unit
        @do = @do + ev;
      }
      return; // закончим разбор
    }
    else // условие на случай плохих данных - если нет маркера Start и End у чанка (тип 28 или 29), то отправляем данные как есть без коррекции заголовка в данном пакете
    { // тип 26 - MTAP с 16-битным смещением, тип 27 - MTAP с 24-битным смещением
    }
    if (needStartCode) // если необходимо добавить стартовый код перед NAL unit
    {
      pendingFrame.Segments.Add(new ByteSearch.ByteSegment(new byte[4]
      {
        0,
        0,
        0,
        1
      }, 0, 4));
    }
    // The segment references the caller's buffer without copying it, so the caller must not reuse
    // that buffer before the frame is emitted.
    pendingFrame.Segments.Add(new ByteSearch.ByteSegment(b, c + skipBytes, e - skipBytes)); // byte NAL unit данные без исключенных байт (для FU заголовка)
    lastNalUnitPos = nalUnitPos; // запоминаем позицию NAL unit
    // f marks the last packet of a frame; segments collect across calls until it is set and are
    // cleared only after EmitFrame.
    if (f)
    {
      EmitFrame(pendingFrame, m, ref p); // обрабатываем данные из фрейм буфера
      pendingFrame.Segments.Clear(); // чистим список байт для NAL unit 
    }
  }
  public void FlushFrame(Guid b, ref long c)
  {
    // отправим на обработку последние данные, оставшиеся в буфере (перед закрытием соединения)
    if (pendingFrame.Segments.Count < 1 || pendingFrame.SpecInitData == null)
    {
      return; // так как обработчик данных был только запущен и данных нет, то заканчиваем обработку потока
    }
    EmitFrame(pendingFrame, b, ref c); // обрабатываем данные из фрейм буфера
    pendingFrame.Segments.Clear();
  }
  protected Gardalor.Frames.Video.RawH264IFrame PrepareKeyFrame(Gardalor.Frames.Video.RawH264IFrame b)
  {
    // Each key frame starts a new GOV, so the P-frame count goes back to zero here.
    GovCounter = 0L;
    b.SpecInitData = specInitData;
    return b; // возвращаем данные вместе с заголовком NAL unit
  }
  protected Gardalor.Frames.Video.RawH264PFrame CountGovFrame(Gardalor.Frames.Video.RawH264PFrame b)
  {
    GovCounter = GovCounter + 1;
    // The exception is raised from EmitFrame, so a GOV longer than CameraSettings.MaxGovSize stops
    // frame delivery and reaches the caller of ProcessNalUnit.
    if (GovCounter > (long)CameraSettings.MaxGovSize)
    {
      throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
    }
    return b; // возвращаем данные вместе с заголовком NAL unit
  }
  // контейнер структур
  public class PendingFrame
  {
    public byte[] SpecInitData; // данные для формирования I-фрейма
    public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>(); // данные обрабатываемого NAL unit
    public int SliceType = -1; // тип кадр NAL Unit (1 = p-frame, 5 = I-frame) 
    public PendingFrame()
    {
    }
    public PendingFrame(byte[] b)
    {
      SpecInitData = b;
    }
  }
  public delegate void RawFrameCallback(Gardalor.Frames.Video.RawH264Frame _frame);
}
// кадр - отдельно распаршенный кадр (сам массив байт = 00 00 00 01 - NAL (заголовок) + данные)
// NAL unit - один из видов видеокадра или сам видеокадр = NAL- заголовок (0000 0001) + тип nal unit + данные
// чанк - часть данных от полученного пакета
