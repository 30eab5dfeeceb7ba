using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor;
using Basic.Parsing.ContentLevel.H264;
using System.Linq;
using Basic.Threading;

public class H264StreamAssembler
{
  /// <summary>
  /// Collects one frame: the parameter-set bytes to prepend and the segments gathered so far.
  /// NalSliceType stays -1 until a slice header is parsed, and EmitFrame refuses to build a frame
  /// while it is -1.
  /// </summary>
  public class FrameBuffer
  {
    public byte[] SpecInitData;

    public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();

    public int NalSliceType;

    public FrameBuffer()
    {
      this.NalSliceType = -1;
    }

    public FrameBuffer(byte[] b)
    {
      this.SpecInitData = b;
      this.NalSliceType = -1;
    }
  }

  /// <summary>
  /// Splits a stream at each 00 00 01 start code and widens every code to four bytes by prepending
  /// a zero. For b = 00 00 01 67 AA 00 00 01 68 BB it returns 00 00 00 01 67 AA and 00 00 00 01 68
  /// BB.
  /// </summary>
  public static List<byte[]> SplitNalUnits(byte[] b)
  {
    byte[] array = new byte[3]
    {
      0,
      0,
      1
    };
    List<byte[]> list = new List<byte[]>(4);

    if (b == null || array == null || b.Length < 1 || array.Length < 1) return list;
    {
      int startIndex = ByteSearch.IndexOf2(b, array, 0, b.Length);
      while (startIndex >= 0)
      {
        if (startIndex + array.Length > b.Length) break;
        // The search starts past the current start code so that code is not found again; the
        // result is used as a position in b to size the chunk.
        int lastIndex = ByteSearch.IndexOf2(b, array, startIndex + array.Length, b.Length - startIndex - array.Length);
        // A positive index ends this chunk just before the next start code; otherwise the chunk
        // runs to the end of b.
        if (lastIndex > 0)
        {
          // нашли следующее вхождение
          byte[] array2 = new byte[lastIndex - startIndex + 1];
          // сами дописываем ведущий нулевой байт
          array2[0] = 0;
          System.Buffer.BlockCopy(b, startIndex, array2, 1, array2.Length - 1);
          list.Add(array2);
        }
        else
        {
          // не нашли: взятое от начала и до конца
          byte[] array3 = new byte[b.Length - startIndex + 1];
          array3[0] = 0;
          System.Buffer.BlockCopy(b, startIndex, array3, 1, array3.Length - 1);
          list.Add(array3);
        }
        // A negative index ends the loop after the final chunk has been added.
        startIndex = lastIndex;
      }
    }
    return list;
  }

  protected IBytesMemoryManager MemoryManager;

  public FrameReadyHandler FrameReady;

  protected byte[] SpecInitData;

  protected bool AwaitingKeyFrame = true;

  protected RawFrame[] FrameCache;

  protected SliceHeaderParser HeaderParser = new SliceHeaderParser();

  protected SliceHeaderParser ValidationParser = new SliceHeaderParser();

  protected long SequenceOffset;

  private int lastFrameNumber;

  protected long AuxCounter1;

  protected long AuxCounter2;

  protected long GovFrameCount;

  private FrameBuffer currentFrame = new FrameBuffer();

  private int sliceType;

  private byte[] sps;

  private byte[] pps;

  private int payloadOffset;

  private bool needsStartCode;

  private int frameNumber;

  public H264StreamAssembler()
  {
    this.MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
    this.FrameCache = new RawFrame[512];
  }

  public void ResetState()
  {
    this.AwaitingKeyFrame = true;
    this.sps = null;
    this.pps = null;
    this.SpecInitData = null;
    this.HeaderParser = new SliceHeaderParser();
    this.currentFrame.NalUnits.Clear();
    this.currentFrame.SpecInitData = null;
  }

  /// <summary>
  /// Takes the low five bits of the NAL header byte; for example, 0x67 &amp; 31 = 7 (SPS) and 0x65
  /// &amp; 31 = 5.
  /// </summary>
  protected int GetNalType(byte[] b, int c)
  {
    return (int)b[c] & 31;
  }

  /// <summary>
  /// Concatenates SPS then PPS, each with its 4-byte prefix. Only when ValidationParser returns 0
  /// does the result become SpecInitData, get attached to the current frame and get loaded into
  /// HeaderParser; a rejected pair leaves the earlier data in place.
  /// </summary>
  private void CombineSpsPps()
  {
    byte[] array = new byte[this.sps.Length + this.pps.Length];
    Buffer.BlockCopy(this.sps, 0, array, 0, this.sps.Length);
    Buffer.BlockCopy(this.pps, 0, array, this.sps.Length, this.pps.Length);
    if (this.ValidationParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(array) == 0)
    {
      this.SpecInitData = array;
      this.currentFrame.SpecInitData = this.SpecInitData;
      this.HeaderParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(this.SpecInitData);
    }
  }

  /// <summary>
  /// Builds a single byte array from the frame's segments, wraps it through MemoryManager and
  /// passes it to FrameReady. Frames without a parsed slice type or without parameter sets are only
  /// logged.
  /// </summary>
  protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
  {
    if (b.NalSliceType == -1)
    {
      Logger.Log("frameBuffer.NALsliceType == -1");
    }
    else if (b.SpecInitData == null)
    {
      Logger.Log("frameBuffer.SpecInitData == null");
    }
    else
    {
      H264_FrameTypes h264_FrameTypes = SliceHeaderParser.ToFrameType(b.NalSliceType);
      int num = 0;
      if (h264_FrameTypes == H264_FrameTypes.I)
      {
        num += b.SpecInitData.Length;
      }
      foreach (ByteSearch.ByteSegment current in b.NalUnits)
      {
        num += current._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
      }
      byte[] array = new byte[num];
      int num2 = 0;
      if (h264_FrameTypes == H264_FrameTypes.I)
      {
        System.Buffer.BlockCopy(b.SpecInitData, 0, array, num2, b.SpecInitData.Length);
        num2 += b.SpecInitData.Length;
      }
      foreach (ByteSearch.ByteSegment current2 in b.NalUnits)
      {
        System.Buffer.BlockCopy(current2._YZUBn4S0DM4OZ6wkyQml7DAkbDd, current2._e4cH66Dq9j5XKIJ3eUu5vDotU5g, array, num2, current2._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
        num2 += current2._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
      }
      RawH264Frame frame = null;
      switch (h264_FrameTypes)
      {
        case H264_FrameTypes.P:
          if (!this.AwaitingKeyFrame)
          {
            var elem = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(array));
            frame = ValidatePFrame(elem);
          }
          break;
        case H264_FrameTypes.I:
          {
            var elem = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(array));
            frame = PrepareIFrame(elem);
            this.AwaitingKeyFrame = false;
            break;
          }
        // B slices and unknown types throw instead of being dropped.
        case H264_FrameTypes.B:
          throw new Exception("Неверный тип КАДРА : тип кадра = B");
        default:
          throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
      }
      if (frame != null)
      {
        this.FrameReady(frame);
      }
    }
  }

  /// <summary>
  /// b[c..c+3] is a prefix, and the NAL header is at c+4. e is the length counted from c, and f
  /// marks the last unit of a frame. m and p are only forwarded to EmitFrame and FlushFrame.
  /// </summary>
  public void ParseNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
  {

    // Needs at least the prefix plus a header byte, and the range must lie inside b.
    if (b == null || e < 5 || b.Length - c < e) return;

    this.payloadOffset = 0;
    this.needsStartCode = false;
    int num = this.GetNalType(b, c + 4);

    #region [NAL1: SPS, PPS]
    // Для VPU h.264 (SPS и PPS)  посылаем им просто в начало I кадра
    if (num == 7 || num == 8)
    {
      bool spsPpsChanged = false;

      if (num == 7)
      {
        // The full range including the prefix is stored, and it is copied only when it differs
        // from the cached copy, so repeated identical parameter sets do not rebuild SpecInitData.
        if (!ByteSearch.RangeEquals(sps, 0,
          sps == null ? 0 : sps.Length
          , b, c, e))
        {
          sps = new byte[e];
          Array.Copy(b, c, sps, 0, e);
          spsPpsChanged = true;
        }
      }
      else
      if (!ByteSearch.RangeEquals(pps, 0,
        pps == null ? 0 : pps.Length
        , b, c, e))
      {
        pps = new byte[e];
        Array.Copy(b, c, pps, 0, e);
        spsPpsChanged = true;
      }

      // оба не null и есть обновления одного из них
      if (spsPpsChanged && sps != null && pps != null
        && sps.Length != 0 && pps.Length != 0
        )
      {
        // если IDR кадр еще не получили - объединение геттим сразу
        // если IDR кадр уже был - также обновляем
        if (this.SpecInitData == null)
        {
          this.CombineSpsPps();
        }
        else
        {
          this.CombineSpsPps();
        }
      }

      // прекращаем обработку
      return;
    }
    #endregion

    // Slice data is ignored while this check on HeaderParser fails. In practice that holds until
    // CombineSpsPps has loaded valid parameter sets.
    if (!this.HeaderParser._CcUAIluhYRS0RSlkR1mnyiXARhP()) return;

    // для I и IDR кадров сохраняем тип и начальное смещение
    if (num == 5 || num == 1)
    {
      // Single slice: the slice type and frame number come from the header at c+4, and the whole
      // unit including its prefix becomes the segment.
      this.HeaderParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 4, ref this.currentFrame.NalSliceType, ref this.frameNumber);
      this.payloadOffset = 0;
    }
    // пропускаем SEI
    else if (num == 6)
    {
      return;
    }
    else
    {
      if (num == 0 || num == 2 || num == 3 || num == 4 || (num >= 9 && num <= 23))
      {
        return;
      }
      if (num == 28)
      {
        // FU-A
        if (e < 6)
        {
          return;
        }
        // S bit set, so this is the first fragment. The slice header is parsed from c+5 and then
        // that byte is overwritten with the rebuilt NAL header, so this call changes the caller's
        // buffer.
        if ((b[c + 5] & 128) == 128)
        {
          this.HeaderParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 5, ref this.currentFrame.NalSliceType, ref this.frameNumber);
          this.payloadOffset = 5;
          // NRI from the indicator plus the type from the FU header; for example, indicator 0x7C
          // and header 0x85 give 0x60 + 5 = 0x65.
          b[c + 5] = (byte)(((int)b[c + 4] & 224) + ((int)b[c + 5] & 31));
          this.needsStartCode = true;
        }
        else
        {
          // Middle and end fragments both skip the prefix, indicator and FU header, so only raw
          // payload is appended.
          if ((b[c + 5] & 64) == 64)
          {
            this.payloadOffset = 6;
          }
          else
          {
            this.payloadOffset = 6;
          }
        }
      }
      else
      {
        if (num == 24)
        {
          // STAP-A
          int num3 = c + 5;
          // Each aggregated unit is a 2-byte big-endian size followed by the unit. The loop needs
          // both size bytes in range and stops at a unit that overruns the packet.
          while (num3 + 1 < c + e)
          {
            // For example, size bytes 00 0A give 10, and the unit is copied into a 14-byte array
            // behind 00 00 00 01 before being parsed recursively.
            ushort num4 = (ushort)((int)b[num3 + 1] | ((int)b[num3] << 8));
            num3 += 2;
            if (num3 + (int)num4 > c + e)
            {
              break;
            }
            byte[] array = new byte[(int)(num4 + 4)];
            array[3] = 1;
            Buffer.BlockCopy(b, num3, array, 4, (int)num4);
            this.ParseNalUnit(array, 0, array.Length, false, m, ref p);
            num3 += (int)num4;
          }
          // Inner units are parsed with f false, so the frame is completed here once, after all of
          // them.
          if (f)
          {
            this.FlushFrame(m, ref p);
          }
          return;
        }
        if (num == 29)
        {
          // FU-B
          if (e < 8)
          {
            return;
          }
          if ((b[c + 5] & 128) == 128)
          {
            // FU-B start fragment: the same header rebuild, written after the 16-bit decoding
            // order number at c+7, and payloadOffset 7 starts the segment there.
            b[c + 7] = (byte)(((int)b[c + 4] & 224) + ((int)b[c + 5] & 31));
            this.HeaderParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 7, ref this.currentFrame.NalSliceType, ref this.frameNumber);
            this.needsStartCode = true;
            this.payloadOffset = 7;
          }
          else
          {
            if ((b[c + 5] & 64) == 64)
            {
              this.payloadOffset = 7;
            }
            else
            {
              this.payloadOffset = 7;
            }
          }
        }
        else
        {
          if (num == 25)
          {
            // STAP-B
            int num5 = c + 7;
            while (num5 + 1 < c + e)
            {
              ushort num6 = (ushort)((int)b[num5 + 1] | ((int)b[num5] << 8));
              num5 += 2;
              if (num5 + (int)num6 > c + e)
              {
                break;
              }
              byte[] array2 = new byte[(int)(num6 + 4)];
              array2[3] = 1;
              Buffer.BlockCopy(b, num5, array2, 4, (int)num6);
              // End-of-frame is passed only to the inner unit whose end, plus 2, passes the packet
              // end, meaning the last one that fits.
              this.ParseNalUnit(array2, 0, array2.Length, f && num5 + (int)num6 + 2 > c + e, m, ref p);
              num5 += (int)num6;
            }
            return;
          }
        }
      }
    }

    // A rebuilt fragment header begins its segment, so a 4-byte start code segment is added in
    // front of it.
    if (this.needsStartCode)
    {
      // всегда для FU-A заголовок начального смещения удаляем, поэтому его восстанавливаем, если есть S=1 в этом же буфере
      this.currentFrame.NalUnits.Add(new ByteSearch.ByteSegment(new byte[4]
        {
          0,
          0,
          0,
          1
        }, 0, 4));
    }

    // The segment records b, the offset and the length; its bytes are copied out only when
    // EmitFrame runs.
    this.currentFrame.NalUnits.Add(new ByteSearch.ByteSegment(b,
      c + this.payloadOffset,
      e - this.payloadOffset));
    this.lastFrameNumber = this.frameNumber;


    // The finally block clears the segments even when EmitFrame throws, so the next frame does not
    // inherit this one's data.
    if (f)
    {
      // Упаковываем каркас в пакет, так как закончилась интерпретация кадра
      try
      {
        this.EmitFrame(this.currentFrame, m, ref p);
      }
      finally
      {
        this.currentFrame.NalUnits.Clear();
      }
    }
  }

  /// <summary>
  /// Emits whatever has been gathered. It does nothing when there are no segments or no parameter
  /// sets.
  /// </summary>
  public void FlushFrame(Guid b, ref long c)
  {
    if (this.currentFrame.NalUnits.Count < 1 || this.currentFrame.SpecInitData == null)
    {
      return;
    }
    this.EmitFrame(this.currentFrame, b, ref c);
    this.currentFrame.NalUnits.Clear();
  }

  /// <summary>
  /// Starts a new group count and attaches the current parameter sets to the frame.
  /// </summary>
  protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
  {
    this.GovFrameCount = 0L;
    // In the case of H264, copies of the SPS and PPS MUST precede all I frames
    b.SpecInitData = this.SpecInitData;

    return b;
  }

  protected RawH264PFrame ValidatePFrame(RawH264PFrame b)
  {
    if (++this.GovFrameCount > CameraSettings.MaxGovSize)
    {
      throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize
        + "), уменьшите размер GOV в настройке камеры.");
    }
    return b;
  }

  public delegate void FrameReadyHandler(RawH264Frame _frame);
}
