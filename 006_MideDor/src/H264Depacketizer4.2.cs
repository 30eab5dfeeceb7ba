using System;
using System.Collections.Generic;
using System.Linq;

  public class H264Depacketizer4 {
        protected Gardalor.IBytesMemoryManager MemoryManager;
        public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);
        public FrameReadyHandler FrameReceived;

        protected byte[] specInitData;
        protected Gardalor.Frames.RawFrame[] RawFrames;
        protected long currentFrameID;
        protected long BaseTimestamp;
        protected long CurrentTimestamp;
        protected long GopFrameCount;
        private int _currentNALunitType;
        private int _NALsliceType;
        private byte[] _SPS;
        private byte[] _PPS;
        private int _nalHeaderCursor;
        private bool _isFuSequenceStarted;
        private int _currentFrameClass;

        /// <summary>
        /// Splits data at every 00 00 01 start code and returns each unit in its own array with one
        /// extra leading zero, so every unit starts with 00 00 00 01. Null or empty input gives an
        /// empty list, and bytes before the first start code are dropped.
        /// </summary>
        public static List<byte[]> SplitNalUnits(byte[] data) {
            var startCode = new byte[] { 0, 0, 1 };
            var result = new List<byte[]>(4);
            if (data == null || data.Length < 1)
                return result;

            var start = ByteArrayUtils.IndexOfSequence(data, startCode, 0, data.Length);
            while (start >= 0 && start + startCode.Length <= data.Length) {
                var next = ByteArrayUtils.IndexOfSequence(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
                // A non-positive search result means there is no further start code, so the last
                // unit runs to the end of data. Example: 00 00 01 67 AA 00 00 01 68 BB yields 00
                // 00 00 01 67 AA first.
                var end = next > 0 ? next : data.Length;
                var unit = new byte[end - start + 1];
                Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
                result.Add(unit);
                start = next;
            }
            return result;
        }

        protected bool awaitingKeyFrame = true;


        /// <summary>
        /// Receives the init data and then reads slice headers, while specParser only checks a
        /// candidate SPS+PPS pair before it is accepted.
        /// </summary>
        protected SliceHeaderParser sliceParser = new SliceHeaderParser();

        protected SliceHeaderParser specParser = new SliceHeaderParser();
        private FrameBuffer H264frameBuffer = new FrameBuffer();

        public H264Depacketizer4() {
            MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288); //preallocate 16mb, 512k frames
            RawFrames = new Gardalor.Frames.RawFrame[512];
        }

        public void Stop() {
            awaitingKeyFrame = true;
            _SPS = null;
            _PPS = null;
            specInitData = null;
            sliceParser = new SliceHeaderParser();
            H264frameBuffer.Segments.Clear();
            H264frameBuffer.SpecInitData = null;
            H264frameBuffer._NALsliceType = -1;
        }



        /// <summary>
        /// Returns nal_unit_type from the low five bits of the byte at offset size, which callers
        /// pass as the position just after a four-byte start code.
        /// </summary>
        protected int GetNALUnitType(byte[] data, int size) {
            return data[size] & 0x1F;
        }

        /// <summary>
        /// Joins the stored SPS and PPS, each still carrying its start code, and adopts the result
        /// only when specParser.Parse returns 0. A rejected pair leaves the earlier init data in
        /// place. Both arrays must be non-null.
        /// </summary>
        private void SupplyVideoSegment()
        {
            byte[] result = new byte[_SPS.Length + _PPS.Length];
            Buffer.BlockCopy(_SPS, 0, result, 0, _SPS.Length);
            Buffer.BlockCopy(_PPS, 0, result, _SPS.Length, _PPS.Length);

            if (this.specParser.Parse(result) == 0)
            {
                this.specInitData = result;
                H264frameBuffer.SpecInitData = specInitData;
                sliceParser.Parse(specInitData);
            }
        }

        /// <summary>
        /// Emits nothing while the slice type is still -1 or no init data is known.
        /// </summary>
        protected void SupplyFrame(FrameBuffer frameBuffer, Guid id, ref long ts) {
            if (frameBuffer._NALsliceType == -1) {
                Logger.LogWarning("frameBuffer.NALsliceType == -1");
                return;
            }

            if (frameBuffer.SpecInitData == null) {
                Logger.LogWarning("frameBuffer.SpecInitData == null");
                return;
            }

            var frameType = SliceHeaderParser.ToFrameType(frameBuffer._NALsliceType);
            var total = 0;
            if (frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame)
                total += frameBuffer.SpecInitData.Length;
            total += frameBuffer.Segments.Sum(d => d.length);

            // form the frame data
            var data = new byte[total];
            var offset = 0;
            if (frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame) {
                Buffer.BlockCopy(frameBuffer.SpecInitData, 0, data, offset, frameBuffer.SpecInitData.Length);
                offset += frameBuffer.SpecInitData.Length;
            }
            foreach (var b in frameBuffer.Segments) {
                Buffer.BlockCopy(b.data, b.offset, data, offset, b.length);
                offset += b.length;
            }

            Gardalor.Frames.Video.RawH264Frame frame = null;
            switch (frameType) {
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.PFrame:
                    if (!awaitingKeyFrame) {
                        var rh264FrameP = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(data));
                        frame = TrayBoundFrameP(rh264FrameP);
                    }
                    break;
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame:
                    var rh264FrameI = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(data));
                    frame = TrayBoundFrameI(rh264FrameI);
                    awaitingKeyFrame = false;
                    break;
                // B frames and any other type throw out of this method, and the caller's
                // Segments.Clear is then skipped.
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.BFrame: {
                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                    };
                default: {
                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
                    };
            }

            if (frame != null)
                FrameReceived(frame);
        }

        /// <summary>
        /// Expects a four-byte start code at index and the NAL or packet header at index+4. Input
        /// shorter than 5 bytes, or running past the array, is ignored. When isH264Key is set, the
        /// buffered frame is supplied and cleared after this payload is queued.
        /// </summary>
        public void ProcessRawFrameData(byte[] data, int index, int length, bool isH264Key, Guid id, ref long ts) {
            if (data == null || length < 5 || data.Length - index < length)
                return;

            // Reset on every call, so cursor 0 queues the whole payload with its start code, and
            // only a first fragment sets the flag.
            _nalHeaderCursor     = 0;
            _isFuSequenceStarted = false;
            var type = GetNALUnitType(data, index + 4);
            // SPS (7) and PPS (8) are stored together with their start code, replaced only when
            // the bytes differ, and never queued as frame data.
            if (type == 7 || type == 8) {
                var changed = false;
                if (type == 7) {
                    if (!ByteArrayUtils.RegionEquals(_SPS, 0, _SPS == null ? 0 : _SPS.Length, data, index, length)) {
                        _SPS = new byte[length];
                        Array.Copy(data, index, _SPS, 0, length);
                        changed = true;
                    }
                } else {
                    if (!ByteArrayUtils.RegionEquals(_PPS, 0, _PPS == null ? 0 : _PPS.Length, data, index, length)) {
                        _PPS = new byte[length];
                        Array.Copy(data, index, _PPS, 0, length);
                        changed = true;
                    }
                }

                // Init data is rebuilt only when a set actually changed and both sets are present.
                if (changed && _SPS != null && _PPS != null && _SPS.Length > 0 && _PPS.Length > 0) {
                    if (specInitData == null) {
                        SupplyVideoSegment();
                    } else {
                        SupplyVideoSegment();
                    }
                }
                return;
            }

            // Until the slice parser holds init data, everything except STAP-A and STAP-B is
            // dropped; those two can still carry the SPS and PPS.
            if (! sliceParser.GotBasic() && type != 24 && type != 25)
                return;

            _currentNALunitType = 0;

            switch (type) {
                // For IDR (5) and non-IDR (1) slices, PrepareNAL updates the slice type that the
                // frame buffer keeps.
                case 5:
                case 1: {
                        _currentNALunitType = sliceParser.PrepareNAL(data, index + 4, ref H264frameBuffer._NALsliceType, ref _NALsliceType);
                        _nalHeaderCursor    = 0;
                        break;
                    }
                case 6: return;
                // Other single NAL types are logged and dropped.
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
                case 23: {
                        Logger.LogWarning($"H.264 Предупреждение: пришел NalUnit с типом = {type}");
                        return;
                    }
                // In FU-A, index+4 holds the FU indicator and index+5 the FU header; bit 0x80 of
                // the header marks the first fragment and 0x40 the last.
                case 28: {
                        if (length < 6)
                            return;

                        if ((data[index + 5] & 0x80) == 0x80) {
                            _currentNALunitType = sliceParser.PrepareNAL(data, index + 5, ref H264frameBuffer._NALsliceType, ref _NALsliceType);
                            _nalHeaderCursor    = 5;
                            // Rebuilds the original NAL header in the caller's array from the
                            // indicator's F and NRI bits and the header's type bits. Example: 0x7C
                            // and 0x85 give 0x60 + 0x05 = 0x65.
                            data[index + 5]     = (byte) ((data[index + 4] & 0xE0) + (data[index + 5] & 0x1F));
                            _isFuSequenceStarted = true;
                        } else if ((data[index + 5] & 0x40) == 0x40) {
                            // Later fragments skip the start code, indicator and FU header, so
                            // only their payload is appended.
                            _nalHeaderCursor = 6;
                        } else {
                            _nalHeaderCursor              = 6;
                        }
                        break;
                    }
                case 24: {
                        //STAP-A
                        var pos = index + 5;
                        while (pos + 1 < index + length) {
                            // Sizes are 16-bit big-endian, so 0x01 0x2C gives 300; reading starts
                            // after the start code and the STAP header.
                            var frameSize = (ushort) ((data[pos + 1] << 0) | (data[pos + 0] << 8));
                            pos += 2;
                            // A size that runs past the payload stops parsing, but units already
                            // handled are kept.
                            if (pos + frameSize > index + length)
                                break; //broken packet

                            // Each unit gets a 00 00 00 01 prefix and is fed back through this
                            // method with the same isH264Key, so it is handled as if it had
                            // arrived alone.
                            var nalFrame = new byte[frameSize + 4];
                            nalFrame[3] = 1;
                            Buffer.BlockCopy(data, pos, nalFrame, 4, frameSize);
                            ProcessRawFrameData(nalFrame, 0, nalFrame.Length, isH264Key, id, ref ts);
                            pos += frameSize;
                        }
                        return;
                    };
                // FU-B is the same as FU-A, but a two-byte decoding order number at index+6 and
                // index+7 follows the FU header.
                case 29: {
                        if (length < 8)
                            return;

                        if ((data[index + 5] & 0x80) == 0x80) {
                            _currentNALunitType = sliceParser.PrepareNAL(data, index + 7, ref H264frameBuffer._NALsliceType, ref _NALsliceType);
                            // The rebuilt header overwrites index+7 and the segment starts there;
                            // later fragments skip all eight prefix bytes.
                            data[index + 7]     = (byte) ((data[index + 4] & 0xE0) + (data[index + 5] & 0x1F));
                            _isFuSequenceStarted = true;
                            _nalHeaderCursor    = 7;
                        } else if ((data[index + 5] & 0x40) == 0x40) {
                            _nalHeaderCursor = 8;
                        } else {
                            _nalHeaderCursor              = 8;
                        }
                        break;
                    };
                // STAP-B adds a two-byte decoding order number after its header, so sizes start at
                // index+7.
                case 25: {
                        //STAP-B
                        var pos = index + 7;
                        while (pos + 1 < index + length) {
                            var frameSize = (ushort) ((data[pos + 1] << 0) | (data[pos + 0] << 8));
                            pos += 2;
                            if (pos + frameSize > index + length)
                                break; //broken packet

                            var nalFrame = new byte[frameSize + 4];
                            nalFrame[3] = 1;
                            Buffer.BlockCopy(data, pos, nalFrame, 4, frameSize);
                            ProcessRawFrameData(nalFrame, 0, nalFrame.Length, isH264Key, id, ref ts);
                            pos += frameSize;
                        }
                        return;
                    }
                case 30: {
                        break;
                    }
                case 31: {
                        break;
                    }
                default: {
                        break;
                    }
            }

            // A first fragment has no start code of its own, so 00 00 00 01 is queued in front of
            // it.
            if (_isFuSequenceStarted) {
                H264frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
            }

            H264frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(data, index + _nalHeaderCursor, length - _nalHeaderCursor));

            _currentFrameClass = _NALsliceType;

            if (isH264Key) {
                SupplyFrame(H264frameBuffer, id, ref ts);
                H264frameBuffer.Segments.Clear();
            }
        }

        /// <summary>
        /// Supplies any queued segments that no payload marked as the end of a frame, and does
        /// nothing while the buffer is empty or no init data is known.
        /// </summary>
        public void FinishRawFrameData(Guid id, ref long _addInfo) {
            if (H264frameBuffer.Segments.Count < 1 || H264frameBuffer.SpecInitData == null)
                return;
            SupplyFrame(H264frameBuffer, id, ref _addInfo);
            H264frameBuffer.Segments.Clear();
        }

        /// <summary>
        /// Starts a new group: the P-frame count restarts at zero and the frame carries the current
        /// init data.
        /// </summary>
        protected Gardalor.Frames.Video.RawH264IFrame TrayBoundFrameI(Gardalor.Frames.Video.RawH264IFrame frame) {
            GopFrameCount      = 0;
            frame.SpecInitData = specInitData;

            return frame;
        }

        protected Gardalor.Frames.Video.RawH264PFrame TrayBoundFrameP(Gardalor.Frames.Video.RawH264PFrame frame) {
            if (++GopFrameCount > Specification.MaxGovLength)
                throw new System.ApplicationException("Слишком большой размер GOV (более " + Specification.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
            return frame;
        }


        /// <summary>
        /// Holds the segments and slice type of one access unit; SupplyFrame refuses the buffer
        /// while the slice type is -1.
        /// </summary>
        public class FrameBuffer {
            public byte[] SpecInitData;
            public List<ByteArrayUtils.NalSegment> Segments = new List<ByteArrayUtils.NalSegment>();
            public int _NALsliceType = -1; //тип кадра. Например  I или P кадр в случае H.264

            public FrameBuffer() {
            }

            public FrameBuffer(byte[] specInitData) {
                SpecInitData = specInitData;
            }
        }
    }
