using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Basic.Parsing.ContentLevel.H264;

public class H264Depacketizer {
		protected Gardalor.IBytesMemoryManager MemoryManager;
        /// <summary>
        /// Invoked directly by EmitFrame, so it must be assigned before any frame completes, or
        /// invoking the null delegate throws.
        /// </summary>
        public H264Depacketizer.FrameReadyHandler FrameReady;
        protected byte[] SpecInitData;
        protected bool AwaitingKeyFrame = true;
        /// <summary>
        /// Holds the parameter sets that slice headers are parsed against; it is replaced only
        /// after SpecValidator accepts a new SPS+PPS pair.
        /// </summary>
        protected SliceHeaderParser ParameterSets = new SliceHeaderParser();
        /// <summary>
        /// Scratch parser for checking a candidate SPS+PPS pair, so that a bad pair never replaces
        /// the working ParameterSets.
        /// </summary>
        protected SliceHeaderParser SpecValidator = new SliceHeaderParser();
		protected Gardalor.Frames.RawFrame[] RawFrameCache;
		protected long BaseTicks;
		protected long DecodeTicks;
		protected long PresentTicks;
		protected long GopFrameCount;

        private H264Depacketizer.FrameBuffer _frameBuffer = new H264Depacketizer.FrameBuffer();

		public         H264Depacketizer()
		{
			MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);
			RawFrameCache = new Gardalor.Frames.RawFrame[512];
		}

		public void Reset()
		{
            AwaitingKeyFrame = true;
            _sps = null;
            _pps = null;
			SpecInitData = null;
			ParameterSets = new SliceHeaderParser();
			_frameBuffer.Segments.Clear();
		}

		/// <summary>
		/// Splits an Annex B byte stream at each 00 00 01 start code. Every piece is widened to a
		/// 4-byte start code by adding a leading zero and runs up to the next start code. For
		/// example, 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00 01 67 AA and 00 00 00 01 68 BB.
		/// Null or empty input returns an empty list.
		/// </summary>
		public static System.Collections.Generic.List<byte[]> SplitNalUnits(byte[] b)
		{
			byte[] c = new byte[]{0, 0, 1};
			System.Collections.Generic.List<byte[]> e = new System.Collections.Generic.List<byte[]>(4);
			if (((((b == null) || (c == null))) || ((b.Length < 1))) || ((c.Length < 1)))
			{
				return e;
			}

			{
				int m = ByteHelper.IndexOfSequence(b, c, 0, b.Length);
				int p;
				while (m >= 0)
				{
					if (((m + c.Length) > b.Length))
					{
						break;
					}

					p = ByteHelper.IndexOfSequence(b, c, m + c.Length, (b.Length - m) - c.Length);
					// A later start code was found, so this piece ends just before it; otherwise
					// the else branch takes everything up to the end of the buffer.
					if ((p > 0))
					{
						byte[] s = new byte[(p - m) + 1];
						s[0] = 0;
						System.Buffer.BlockCopy(b, m, s, 1, s.Length - 1);
						e.Add(s);
					}
					else
					{
						byte[] x = new byte[(b.Length - m) + 1];
						x[0] = 0;
						System.Buffer.BlockCopy(b, m, x, 1, x.Length - 1);
						e.Add(x);
					}

					// When no later start code was found, p is not a valid index and the loop
					// ends.
					m = p;
				}
			}

			return e;
		}

		/// <summary>
		/// The low five bits of the NAL header byte are nal_unit_type, for example 0x65 &amp; 31 =
		/// 5.
		/// </summary>
		protected int GetNalUnitType(byte[] b, int c)
		{
			return b[c] & 31;
		}

        /// <summary>
        /// Joins the cached SPS and PPS, each still carrying its start code, into one buffer. If
        /// the validator does not return 0, the previous SpecInitData stays in place.
        /// </summary>
        private void BuildSpecInitData()
        {
            byte[] b = new byte[_sps.Length + _pps.Length];
            System.Buffer.BlockCopy(_sps, 0, b, 0, _sps.Length);
            System.Buffer.BlockCopy(_pps, 0, b, _sps.Length, _pps.Length);
            if (SpecValidator.Parse(b) == 0)
            {
                this.SpecInitData = b;
                _frameBuffer.SpecInitData = SpecInitData;
                ParameterSets.Parse(this.SpecInitData);
            }
        }

        protected void EmitFrame(H264Depacketizer.FrameBuffer b, Guid c, ref long e)
		{
            if (b.NalSliceType == -1)
            {
                Logger.Warning("frameBuffer.NALsliceType == -1");
                return;
            }

            if (b.SpecInitData == null)
            {
                Logger.Warning("frameBuffer.SpecInitData == null");
                return;
            }

            // NalSliceType was written by ParseSliceHeader through a ref parameter while the
            // slices arrived.
            Basic.Parsing.ContentLevel.H264.H264_FrameTypes m = SliceHeaderParser.ToFrameType(b.NalSliceType);
			int p = 0;
            if (m == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I)
            {
                p = p + b.SpecInitData.Length;
            }

			foreach (ByteHelper.NalSegment ev in b.Segments)
			{
				p = p + ev.Length;
			}

			byte[] s = null;
			s = new byte[p];
			{
				int by = 0;
                if (m == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I)
                {
                    System.Buffer.BlockCopy(b.SpecInitData, 0, s, by, b.SpecInitData.Length);
                    by = by + b.SpecInitData.Length;
                }

                foreach (ByteHelper.NalSegment ev in b.Segments)
                {
                    System.Buffer.BlockCopy(ev.Buffer, ev.Offset, s, by, ev.Length);
                    by = by + ev.Length;
                }
            }

			Gardalor.Frames.Video.RawH264Frame x = null;
            switch (m)
            {
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.P:
                    {
                        if (!AwaitingKeyFrame)
                        {
                            // P frames go through the GOP-length check, which can throw.
                            Gardalor.Frames.Video.RawH264PFrame id = new Gardalor.Frames.Video.RawH264PFrame(this.MemoryManager.CreateReferencedBytesFrom(s));
                            x = this.CheckGopLength(id);
                        }
                    }
                    break;

                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I:
                    {
                        Gardalor.Frames.Video.RawH264IFrame gd = new Gardalor.Frames.Video.RawH264IFrame(this.MemoryManager.CreateReferencedBytesFrom(s));
                        x = this.MarkKeyFrame(gd);
                        AwaitingKeyFrame = false;
                    }
                    break;

                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.B:
                    {
                        throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
                    }

                default:
                    {
                        throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
                    }
            }

			if (x != null)
			{
				// Reached only when a frame was built; a P frame dropped while awaiting a key
				// frame produces nothing.
				this.FrameReady(x);
			}
		}

		public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);

        private int _lastFrameNum = 0;
        private int _nalSliceType;

        private byte[] _sps = null;
        private byte[] _pps = null;

        private int _payloadOffset;
        private bool _insertStartCode;
        private int _frameNum;

        /// <summary>
        /// b holds one NAL unit of e bytes starting at c, beginning with a 4-byte start code, so
        /// the NAL header sits at c+4. When m (the marker flag) is true, the frame collected so far
        /// is emitted.
        /// </summary>
        public void ProcessNalUnit(byte[] b, int c, int e, bool m, Guid p, ref long s)
        {
            if (b == null || e < 5 || (b.Length - c) < e)
            {
                return;
            }

            // Both are reset on every call, so a setting left from the previous fragment cannot
            // carry over.
            this._payloadOffset = 0;
            this._insertStartCode = false;

            int x = this.GetNalUnitType(b, c + 4);

            if (x == 7 || x == 8)
            {
                bool flag2 = false;
                if (x == 7)
                {
                    // An SPS or PPS that is identical to the cached one is ignored, so repeated
                    // parameter sets do not rebuild SpecInitData.
                    if (!ByteHelper.RegionEquals(_sps, 0, (_sps == null) ? 0 : _sps.Length, b, c, e))
                    {
                        _sps = new byte[e];
                        Array.Copy(b, c, _sps, 0, e);
                        flag2 = true;
                    }
                }
                else if (!ByteHelper.RegionEquals(_pps, 0, (_pps == null) ? 0 : _pps.Length, b, c, e))
                {
                    _pps = new byte[e];
                    Array.Copy(b, c, _pps, 0, e);
                    flag2 = true;
                }

                // SpecInitData is rebuilt only when one of the two sets changed and both are
                // present.
                if (flag2 && (_sps != null) && (_pps != null) && (_sps.Length != 0) && (_pps.Length != 0))
                {
                    if (this.SpecInitData == null)
                    {
                        this.BuildSpecInitData();
                    }
                    else
                    {
                        this.BuildSpecInitData();
                    }
                }
                return;
            }
            else
            {
                // Slices are dropped until valid parameter sets exist. Aggregation packets still
                // pass, because they may carry the SPS and PPS themselves.
                if (!ParameterSets.IsReady() && x != 24 && x != 25)
                {
                    return;
                }

                int num4 = 1;

                // A single IDR or non-IDR slice is stored whole, start code included, so the
                // payload offset stays 0.
                if (x == 5 || x == 1)
                {
                    num4 = ParameterSets.ParseSliceHeader(b, c + 4, ref this._frameBuffer.NalSliceType, ref this._frameNum);
                    this._payloadOffset = 0;
                }
                else
                {
                    if (x == 6)
                    {
                        return;
                    }
                    switch (x)
                    {
                        case 0:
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
                            Logger.Warning("H.264 Предупреждение: пришел NalUnit с типом = " + x);
                            return;

                        case 28:
                            {
                                if ((b.Length - c) < 6)
                                {
                                    return;
                                }
                                // FU-A start fragment. The byte at c+5 is overwritten with a
                                // rebuilt NAL header: the F and NRI bits of the FU indicator plus
                                // the type bits of the FU header. For example, 0x7C and 0x85 give
                                // 0x60 + 0x05 = 0x65. A separate start code is then inserted in
                                // front, and the payload begins at that header.
                                if ((b[c + 5] & 128) == 128)
                                {
                                    num4 = ParameterSets.ParseSliceHeader(b, c + 5, ref this._frameBuffer.NalSliceType, ref this._frameNum);
                                    this._payloadOffset = 5;

                                    b[c + 5] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));
                                    this._insertStartCode = true;
                                }
                                else if ((b[c + 5] & 64) == 64)
                                {
                                    // Middle and end fragments skip the start code, the FU
                                    // indicator and the FU header (4+1+1), so only slice data is
                                    // appended.
                                    this._payloadOffset = 6;
                                }
                                else
                                {
                                    this._payloadOffset = 6;
                                }
                                break;
                            }
                        case 24:
                            {
                                // Multiple NAL units in an RTP packet
                                int by = c + 5;

                                while ((by + 1) < (c + e))
                                {
                                    ushort @do = (ushort)((b[by + 1]) | (b[by] << 8));

                                    by += 2;
                                    if (@do > ((c + e) - by))
                                    {
                                        break;
                                    }
                                    byte[] ev = new byte[@do + 4];
                                    ev[3] = 1;
                                    Buffer.BlockCopy(b, by, ev, 4, @do);
                                    this.ProcessNalUnit(ev, 0, ev.Length, m, p, ref s);

                                    by += @do;
                                }

                                return;
                            }
                        case 29:
                            {
                                if ((b.Length - c) < 8)
                                {
                                    return;
                                }
                                // FU-B has a 2-byte DON after the FU header. On the start
                                // fragment, the second DON byte at c+7 is overwritten with the
                                // rebuilt NAL header, so the payload starts there.
                                if ((b[c + 5] & 128) == 128)
                                {
                                    num4 = ParameterSets.ParseSliceHeader(b, c + 7, ref this._frameBuffer.NalSliceType, ref this._frameNum);

                                    b[c + 7] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));
                                    this._insertStartCode = true;
                                    this._payloadOffset = 7;
                                }
                                else if ((b[c + 5] & 64) == 64)
                                {
                                    // Non-start FU-B fragments skip the start code, the indicator,
                                    // the FU header and the 2-byte DON (4+1+1+2).
                                    this._payloadOffset = 8;
                                }
                                else
                                {
                                    this._payloadOffset = 8;
                                }
                                break;
                            }
                        case 25:
                            {
                                // Multiple NAL units in an RTP packet
                                int by = c + 7;

                                while ((by + 1) < (c + e))
                                {
                                    ushort @do = (ushort)((b[by + 1]) | (b[by] << 8));

                                    by = by + 2;
                                    if (@do > ((c + e) - by))
                                    {
                                        break;
                                    }
                                    byte[] @if = new byte[@do + 4];
                                    @if[3] = 1;
                                    Buffer.BlockCopy(b, by, @if, 4, @do);
                                    this.ProcessNalUnit(@if, 0, @if.Length, m, p, ref s);

                                    by = by + @do;
                                }

                                return;
                            }
                        default:
                            break;
                    }
                }

                // Set only for FU start fragments, whose reassembled unit has no start code of its
                // own in the buffer.
                if (this._insertStartCode)
                {
                    this._frameBuffer.Segments.Add(new ByteHelper.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
                }

                this._frameBuffer.Segments.Add(new ByteHelper.NalSegment(b, c + this._payloadOffset, e - this._payloadOffset));

                this._lastFrameNum = this._frameNum;

                if (m)
                {
                    this.EmitFrame(this._frameBuffer, p, ref s);
                    this._frameBuffer.Segments.Clear();
                }

                return;
            }
        }

        /// <summary>
        /// Emits any partly collected frame, for example one whose marker packet never arrived, but
        /// only if parameter sets are already known.
        /// </summary>
        public void Flush(Guid b, ref long c)
        {
            if (_frameBuffer.Segments.Count < 1 ||
                _frameBuffer.SpecInitData == null)
            {
                return;
            }

            this.EmitFrame(_frameBuffer, b, ref c);
            _frameBuffer.Segments.Clear();
        }

		/// <summary>
		/// Starts a new GOP and attaches the current parameter sets to the keyframe.
		/// </summary>
		protected Gardalor.Frames.Video.RawH264IFrame MarkKeyFrame(Gardalor.Frames.Video.RawH264IFrame b)
		{
			GopFrameCount = 0;
			b.SpecInitData = this.SpecInitData;
			return b;
		}

		protected Gardalor.Frames.Video.RawH264PFrame CheckGopLength(Gardalor.Frames.Video.RawH264PFrame b)
		{
			if (((++GopFrameCount) > CameraLimits.MaxGovLength))
			{
				throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraLimits.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
			}

			return b;
		}

        /// <summary>
        /// Collects the segments of one access unit until it is emitted. NalSliceType stays -1
        /// until a slice header has been parsed, and EmitFrame refuses the buffer while it is -1.
        /// </summary>
        public class FrameBuffer
        {
            public byte[] SpecInitData;
            public System.Collections.Generic.List<ByteHelper.NalSegment> Segments = new System.Collections.Generic.List<ByteHelper.NalSegment>();
            public int NalSliceType = -1;

            public FrameBuffer()
            {
            }

            public FrameBuffer(byte[] b)
            {
                SpecInitData = b;
            }
        }
	}
