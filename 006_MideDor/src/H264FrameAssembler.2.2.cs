public class H264FrameAssembler {
    protected Gardalor.IBytesMemoryManager MemoryManager;
    public H264FrameAssembler.FrameCallback FrameReceived;
    protected byte[] ParameterSetData;
    protected Gardalor.Frames.RawFrame[] FramePool;
    protected long BaseTimestamp;
    protected long LastTimestamp;
    protected long FrameDuration;
    protected long GopFrameCount;

    #region переменные для непрерывного потока с камеры

    private byte[] _sps;
    private byte[] _pps;

    private int _payloadOffset;
    private bool _insertStartCode;

    private int _frameNumber;

    #endregion переменные для непрерывного потока с камеры

    /// <summary>
    /// Splits a buffer on 00 00 01 start codes; each piece runs to the next start code or to the
    /// buffer end, and gets an extra leading zero so it begins with 00 00 00 01. Example:
    /// {0,0,1,0x67,0xAA,0,0,1,0x68} gives {0,0,0,1,0x67,0xAA} and {0,0,0,1,0x68}.
    /// </summary>
    public static System.Collections.Generic.List<byte[]> SplitNalUnits(byte[] b) {
      byte[] c = new byte[] { 0, 0, 1 };

      System.Collections.Generic.List<byte[]> e =
          new System.Collections.Generic.List<byte[]>(4);
      if (b == null || c == null || b.Length < 1 || c.Length < 1) {
        return e;
      }
      // Массив содержит как минимум один элемент
      int m = ByteArrays.IndexOfSequence(
          b, c, 0, b.Length);

      while (m >= 0) {
        if (m + c.Length > b.Length) {
          break;
        }

        int p = ByteArrays.IndexOfSequence(
            b, c, m + c.Length, b.Length - m - c.Length);

        // A positive index means another start code follows, so the piece stops there; otherwise
        // the piece takes the rest of the buffer and the loop ends on the next check.
        if (p > 0) {
          byte[] s = new byte[p - m + 1];
          s[0] = 0;

          System.Buffer.BlockCopy(b, m, s, 1, s.Length - 1);

          e.Add(s);
        }
        else {
          byte[] x = new byte[b.Length - m + 1];
          x[0] = 0;

          System.Buffer.BlockCopy(b, m, x, 1, x.Length - 1);

          e.Add(x);
        }

        m = p;
      }

      return e;
    }

    protected  bool WaitingForIFrame = true;

    /// <summary>
    /// Reads slice headers for slice type and frame number; it only gets parameter sets after
    /// ParameterSetComparer accepts them, and until then ParseNalUnit drops most NAL types.
    /// </summary>
    protected SliceHeaderParser SequenceParser =
        new SliceHeaderParser();

    /// <summary>
    /// Checks a new SPS+PPS pair; a result of 0 lets the pair replace the current one. Reset does
    /// not recreate it.
    /// </summary>
    protected SliceHeaderParser ParameterSetComparer =
        new SliceHeaderParser();

    private PendingFrame _pendingFrame =
        new PendingFrame();

    public H264FrameAssembler() {
      MemoryManager =
          MemoryManagerFactory.GetDefaultProvider().
          CreateBytesMemoryManager(16777216L, 524288);

      FramePool =
          new Gardalor.Frames.RawFrame[512];
    }

    public void Reset() {
      WaitingForIFrame = true;

      _pendingFrame = new PendingFrame();

      _sps = null;
      _pps = null;
      ParameterSetData = null;


      SequenceParser =
          new SliceHeaderParser();
    }

    /// <summary>
    /// The NAL unit type is the low 5 bits of the header byte, e.g. 0x65 &amp; 0x1F = 5 and 0x67
    /// &amp; 0x1F = 7.
    /// </summary>
    protected int GetNalUnitType(byte[] b, int c) {
      return b[c] & 0x1F;
    }

    /// <summary>
    /// Both _sps and _pps must be non-null. They are joined SPS first, each with the 4-byte prefix
    /// it arrived with. If the check fails, the previous parameter sets stay in use.
    /// </summary>
    private void UpdateParameterSets() {
      byte[] b = new byte[_sps.Length +
          _pps.Length];

      System.Buffer.BlockCopy(_sps, 0, b, 0,
          _sps.Length);

      System.Buffer.BlockCopy(_pps, 0, b,
          _sps.Length, _pps.Length);

      if (ParameterSetComparer.ParseParameterSets(b) == 0) {
        ParameterSetData = b;

        _pendingFrame.ParameterSets =
            ParameterSetData;

        SequenceParser.ParseParameterSets(
            ParameterSetData);
      }
    }

    protected void BuildFrame(PendingFrame b,
        System.Guid c, ref long e) {

      if (b.SliceType == -1) {
        Logger.Warn(
            "frameBuffer.NALsliceType == -1");
        return;
      }

      if (b.ParameterSets == null) {
        Logger.Warn(
            "frameBuffer.SpecInitData == null");
        return;
      }

      Basic.Parsing.ContentLevel.H264.H264_FrameTypes m =
          SliceHeaderParser.ToFrameType(
              b.SliceType);

      int p = 0;

      if (m == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I) {
        p += b.ParameterSets.Length;
      }

      foreach (ByteArrays.NalSegment @as in b.NalSegments) {
        p += @as.Length;
      }

      byte[] s = null;
      {
        s = new byte[p];

        int by = 0;

        if (m == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I) {
          System.Buffer.BlockCopy(b.ParameterSets, 0, s, by,
              b.ParameterSets.Length);

          by += b.ParameterSets.Length;
        }

        foreach (ByteArrays.NalSegment ev in b.NalSegments) {
          System.Buffer.BlockCopy(ev.Buffer, ev.Offset, s, by,
              ev.Length);

          by += ev.Length;
        }
      }

      Gardalor.Frames.Video.RawH264Frame x = null;

      // A B frame or an unknown type throws, and the exception reaches the caller of ParseNalUnit
      // or FlushFrame.
      switch (m) {
        case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.P: {
            if (!WaitingForIFrame) {

              Gardalor.Frames.Video.RawH264PFrame id = new Gardalor.Frames.Video.RawH264PFrame(
                  MemoryManager.CreateReferencedBytesFrom(s));

              x = PreparePFrame(id);
            }

            break;
          }
        case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I: {
            Gardalor.Frames.Video.RawH264IFrame gd =
                new Gardalor.Frames.Video.RawH264IFrame(
                    MemoryManager.CreateReferencedBytesFrom(s));

            x = PrepareIFrame(gd);

            WaitingForIFrame = false;

            break;
          }
        case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.B: {
            throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
          }
        default:
          throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
      }

      if (x != null) {
        FrameReceived(x);
      }
    }

    /// <summary>
    /// b holds a NAL unit at offset c with length e. Its header byte is at c+4, after a 4-byte
    /// start code, hence the minimum length of 5. A true m marks the last unit of a frame; p and s
    /// are only passed on to BuildFrame.
    /// </summary>
    public void ParseNalUnit(byte[] b, int c, int e,
        bool m, System.Guid p, ref long s) {

      if (b == null || e < 5 || b.Length - c < e) {
        return;
      }

      // These two fields describe only the current unit, so each call resets them before the unit
      // type picks new values.
      _payloadOffset = 0;
      _insertStartCode = false;

      int x = GetNalUnitType(b, c + 4); // NALtype

      // An SPS or PPS replaces its stored copy, prefix included, only when the bytes differ. The
      // pair is re-checked only after a change and once both are present. These units never become
      // frame segments.
      if (x == (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.SPS ||
          x == (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.PFS) {

        bool @as = false;

        if (x == (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.SPS) {
          if (!ByteArrays.RegionEquals(
              _sps, 0,
              _sps == null ?
              0 : _sps.Length, b, c, e)) {
            _sps = new byte[e];

            System.Array.Copy(b, c, _sps, 0, e);
            @as = true;
          }
        }
        else {
          if (!ByteArrays.RegionEquals(
              _pps, 0,
              _pps == null
              ? 0 : _pps.Length, b, c, e)) {
            _pps = new byte[e];
            System.Array.Copy(b, c, _pps, 0, e);

            @as = true;
          }
        }

        if (@as && _sps != null &&
            _pps != null &&
            _sps.Length > 0 &&
            _pps.Length > 0) {
          if (ParameterSetData == null) {
            UpdateParameterSets();
          }
          else {
            UpdateParameterSets();
          }
        }
        return;
      }

      // Until parameter sets are accepted, every type except 24 and 25 is dropped.
      if (!SequenceParser.IsInitialized() && x != 24 && x != 25) {
        return;
      }

      // A whole slice is parsed from its header and kept complete, prefix included.
      if (x == (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.CodedSliceIDR ||
          x == (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.CodedSliceNonIDR) {
        SequenceParser.ParseSliceHeader(
            b, c + 4, ref _pendingFrame.SliceType,
            ref _frameNumber);

        _payloadOffset = 0;
      }
      else if (x ==
          (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.SEI) {
        return;
      }
      else {

        // Type 0, data partitions and types from AUD up to 23 are logged and dropped.
        if (x == 0 ||
            (x >= (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.CodedSliceDPA &&
             x <= (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.CodedSliceDPC) ||
            (x >= (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.AUD && x <= 23)) {

          Logger.Warn(
              "H.264 Предупреждение: пришел NalUnit с типом = " + x.ToString());
          return;
        }

        switch (x) {
          // Byte c+4 is the FU indicator and c+5 the FU header: 0x80 marks the first fragment and
          // 0x40 the last. On the first fragment the NAL header is rebuilt in place from the
          // indicator's top 3 bits and the header's low 5 bits. Example: 0x7C and 0x85 give 0x60 +
          // 5 = 0x65. The header and payload then start at c+5, behind an added start code. Later
          // fragments skip both bytes.
          case (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.FUA: {
              if (b.Length - c < 6) {
                return;
              }

              if ((b[c + 5] & 128) == 128) {
                SequenceParser.ParseSliceHeader(b, c + 5,
                    ref _pendingFrame.SliceType,
                    ref _frameNumber);

                _payloadOffset = 5;
                b[c + 5] = (byte) ((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));

                _insertStartCode = true;
              }
              else if ((b[c + 5] & 64) == 64) {
                _payloadOffset = 6;
              }
              else {
                _payloadOffset = 6;
              }

              break;
            }
          // Each contained unit has a 2-byte big-endian size, e.g. 0x00 0x1E = 30. The unit is
          // copied behind 00 00 00 01 and parsed again with the same marker. A size larger than
          // the bytes left stops the loop.
          case (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.STAP_A: {
              int by = c + 5;

              while (by + 1 < c + e) {
                ushort @do = (ushort)
                (b[by + 1] | (
                    (ushort) b[by] << 8));

                by += 2;
                if (@do > c + e - by) {
                  break;
                }

                byte[] ev = new byte[@do + 4];

                ev[3] = 1;

                System.Buffer.BlockCopy(b, by, ev, 4, @do);
                ParseNalUnit(ev, 0, ev.Length, m, p, ref s);
                by += @do;
              }

              return;
            }
          // Like FU-A, but two more bytes follow the FU header. A first fragment rebuilds its NAL
          // header at c+7, and later fragments start at c+8.
          case (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.FUB: {
              if (b.Length - c < 8) {
                return;
              }

              if ((b[c + 5] & 128) == 128) {
                SequenceParser.ParseSliceHeader(b, c + 7,
                    ref _pendingFrame.SliceType,
                    ref _frameNumber);

                b[c + 7] = (byte) ((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));

                _insertStartCode = true;

                _payloadOffset = 7;
              }
              else if ((b[c + 5] & 64) == 64) {
                _payloadOffset = 8;
              }
              else {
                _payloadOffset = 8;
              }
              break;
            }
          // Size fields start at c+7, two bytes later than in STAP-A.
          case (int) Basic.Parsing.ContentLevel.H264.H264_NalUnitType.STAP_B: {
              int by = c + 7;
              
              while (by + 1 < c + e) {
                ushort @do = (ushort) (b[by + 1] | ((ushort) b[by] << 8));
                by += 2;

                if (@do > c + e - by) {
                  break;
                }

                byte[] ev = new byte[@do + 4];
                ev[3] = 1;

                System.Buffer.BlockCopy(b, by, ev, 4, @do);

                ParseNalUnit(ev, 0, ev.Length, m, p, ref s);
                by += @do;
              }

              return;
            }
          default: {
              break;
            }
        }
      }

      // Only a rebuilt first fragment needs its own start code; a complete unit already has its
      // prefix, and later fragments continue the same NAL unit.
      if (_insertStartCode) {
        _pendingFrame.NalSegments.Add(
            new ByteArrays.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
      }

      // Example: a first FU-A fragment with e = 1400 gives offset 5 and a 1395-byte segment, right
      // after the 4-byte start code.
      _pendingFrame.NalSegments.Add(
          new ByteArrays.NalSegment(b, c +
          _payloadOffset, e - _payloadOffset));

      // The marker closes the frame. Segments are cleared after building, but SliceType carries
      // over to the next frame.
      if (m) {
        BuildFrame(_pendingFrame, p, ref s);
        _pendingFrame.NalSegments.Clear();
      }
    }

    /// <summary>
    /// Emits a partly collected frame without waiting for a marker. Nothing is emitted when no
    /// segments are pending or no parameter sets were accepted.
    /// </summary>
    public void FlushFrame(System.Guid b, ref long c) {
      if (_pendingFrame.NalSegments.Count < 1 ||
          _pendingFrame.ParameterSets == null) {
        return;
      }

      BuildFrame(_pendingFrame, b, ref c);
      _pendingFrame.NalSegments.Clear();
    }

    /// <summary>
    /// Starts a new GOP count and attaches the parameter sets current when the frame is built.
    /// </summary>
    protected Gardalor.Frames.Video.RawH264IFrame PrepareIFrame(
        Gardalor.Frames.Video.RawH264IFrame b) {
      GopFrameCount = 0;

      b.SpecInitData = ParameterSetData;

      return b;
    }

    protected Gardalor.Frames.Video.RawH264PFrame PreparePFrame(
        Gardalor.Frames.Video.RawH264PFrame b) {
      if (++GopFrameCount >
          StreamSettings.MaxGovLength) {

        throw new System.ApplicationException("Слишком большой размер GOV (более " +
            StreamSettings.MaxGovLength +
            "), уменьшите размер GOV в настройке камеры.");
      }

      return b;
    }

    /// <summary>
    /// Collects the segments of one frame. SliceType stays -1 until a slice header is parsed.
    /// </summary>
    public class PendingFrame {
      public byte[] ParameterSets;
      public System.Collections.Generic.List<ByteArrays.NalSegment> NalSegments =
          new System.Collections.Generic.List<ByteArrays.NalSegment>();
      public int SliceType = -1;

      public PendingFrame() {
      }

      public PendingFrame(byte[] b) {
        ParameterSets = b;
      }
    }

    public delegate void FrameCallback(
        Gardalor.Frames.Video.RawH264Frame _frame);
}
