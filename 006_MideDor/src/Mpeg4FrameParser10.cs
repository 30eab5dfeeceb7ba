/*
 * Reassembles MPEG-4 video from start-code units into whole frames. Each ParseFrame call passes
 * one unit as array b, offset c and length e, and byte 3 of the unit selects how it is handled.
 * Sequence (176), visual object (181) and video object layer (32–47) headers are cached, and once
 * all three are known they are joined into ConfigData. Other units queue in PendingSegments until
 * a VOP (182) turns the queue into an I- or P-frame delivered through FrameReceived. P-frames are
 * dropped until the first I-frame, and GovCounter caps the number of P-frames between I-frames.
 */
using System;
    using System.Collections.Generic;

    using Gardalor;
    using Gardalor.Frames;
    using Gardalor.Frames.Video;

    using Basic.Utils.Network;
    using Basic.Types;



	    public class Mpeg4FrameParser10
	    {
	
	        /// <summary>
	        /// Wraps every assembled frame buffer in AssembleFrameData; it is created with 16 *
	        /// 1048576 (16 MiB) and 524288 as arguments.
	        /// </summary>
	        protected IBytesMemoryManager MemoryManager;
	        /// <summary>
	        /// ParseFrame invokes this without a null check, so it must be assigned before any
	        /// complete frame is parsed.
	        /// </summary>
	        public FrameHandler FrameReceived;
	        public delegate void FrameHandler(RawMPEG4Frame frame);
	
	        /// <summary>
	        /// The three headers joined in order; it stays null until all three have been seen, and
	        /// Reset clears it.
	        /// </summary>
	        protected byte[] ConfigData = null;
	        protected RawFrame[] FrameBuffer;
	
	        protected long ReferenceTime = 0;
	        protected long BaseTime = 0;
	        protected long LastTime = 0;
	        /// <summary>
	        /// Counts P-frames emitted since the last I-frame; PrepareIFrame sets it back to 0.
	        /// </summary>
	        protected long GovCounter = 0;
	
	        /// <summary>
	        /// Last copy of each header, compared byte for byte with incoming units to detect a
	        /// change.
	        /// </summary>
	        protected byte[] SequenceHeader = null;
	        protected byte[] VisualObjectHeader = null;
	        protected byte[] VideoObjectLayerHeader = null;
	
	        /// <summary>
	        /// True after construction and after Reset; P-frames are discarded while it is set, and
	        /// the next I-frame clears it.
	        /// </summary>
	        protected bool AwaitingKeyFrame = true;
	
	        /// <summary>
	        /// Units received since the last VOP, in arrival order; they become the body of the
	        /// next frame.
	        /// </summary>
	        protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();
	
	        public Mpeg4FrameParser10()
	        {
	            MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16 * 1048576L, 524288);
	            FrameBuffer = new RawFrame[512];
	        }
	
	        /// <summary>
	        /// After a reset no frames are emitted until all three headers arrive again; GovCounter
	        /// is not touched here and restarts at the next I-frame.
	        /// </summary>
	        public virtual void Reset()
	        {
	            AwaitingKeyFrame = true;
	            SequenceHeader = null;
	            VisualObjectHeader = null;
	            VideoObjectLayerHeader = null;
	            ConfigData = null;
	            PendingSegments.Clear();
	        }
	
	        /// <summary>
	        /// All three headers must be non-null, which both callers check first. With header
	        /// lengths 5, 9 and 18, ConfigData is 32 bytes and the layer header starts at offset
	        /// 14.
	        /// </summary>
	        private void BuildConfigData()
	        {
	            // Сборка SPEC-кадра
	            ConfigData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
	            System.Buffer.BlockCopy(SequenceHeader, 0, ConfigData, 0, SequenceHeader.Length);
	            System.Buffer.BlockCopy(VisualObjectHeader, 0, ConfigData, SequenceHeader.Length, VisualObjectHeader.Length);
	            System.Buffer.BlockCopy(VideoObjectLayerHeader, 0, ConfigData, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
	        }
	
	        /// <summary>
	        /// Works in two passes: it sums the lengths, then copies in order. With a 32-byte
	        /// ConfigData and queued units of 10 and 900 bytes, the buffer is 942 bytes and the
	        /// units land at offsets 32 and 42.
	        /// </summary>
	        private IReferencedBytes AssembleFrameData(bool withConfigData)
	        {
	            int length = 0;
	            if (withConfigData)
	            {
	                length += ConfigData.Length;
	            }
	
	            foreach (ByteSearch.ByteSegment segment in PendingSegments)
	            {
	                length += segment.Length;
	            }
	
	            byte[] importBuffer = null;
	            importBuffer = new Byte[length];
	
	            int offset = 0;
	            if (withConfigData)
	            {
	                System.Buffer.BlockCopy(ConfigData, 0, importBuffer, offset, ConfigData.Length);
	                offset += ConfigData.Length;
	            }
	
	            foreach (ByteSearch.ByteSegment segment in PendingSegments)
	            {
	                System.Buffer.BlockCopy(segment.Data, segment.Offset, importBuffer, offset, segment.Length);
	                offset += segment.Length;
	            }
	
	            return MemoryManager.CreateReferencedBytesFrom(importBuffer);
	        }
	
	        /// <summary>
	        /// Exceptions from TryParseFrame (B-frames, unknown coding types, an oversized GOV)
	        /// propagate to the caller, and no event is raised for them.
	        /// </summary>
	        public void ParseFrame(byte[] b, int c, int e, Guid f, ref long m)
	        {
	            RawMPEG4Frame frame = TryParseFrame(b, c, e, f, ref m);
	
	            if (frame != null)
	            {
	                FrameReceived(frame);
	            }
	        }
	
	        protected RawMPEG4Frame TryParseFrame(byte[] b, int c, int e, Guid f, ref long m)
	        {
	            RawMPEG4Frame frame = null;
	            // At least 4 bytes are needed to read the start code at c + 3, and the range must
	            // fit inside the array.
	            if ((b == null) || (e < 4) || ((b.Length - c) < e))
	            {
	                return frame;
	            }
	
	            // Only the fourth byte is read; the three prefix bytes before it are not checked.
	            int startCode = b[c + 3];
	            switch (startCode)
	            {
	                case 176:
	                case 181:
	                    {
	                        // SPEC - кадр
	                        bool headerChanged = false;
	                        if (startCode == 176)
	                        {
	                            // The header is replaced only when the incoming bytes differ, so a
	                            // repeated identical header does not rebuild ConfigData.
	                            if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, b, c, e))
	                            {
	                                SequenceHeader = new byte[e];
	                                Array.Copy(b, c, SequenceHeader, 0, e);
	                                headerChanged = true;
	                            }
	                        }
	                        else if (startCode == 181)
	                        {
	                            if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, b, c, e))
	                            {
	                                VisualObjectHeader = new byte[e];
	                                Array.Copy(b, c, VisualObjectHeader, 0, e);
	                                headerChanged = true;
	                            }
	                        }
	
	                        // Пересборка SPEC-кадра
	                        if (headerChanged && SequenceHeader != null && SequenceHeader.Length > 0 &&
	                                                                            VisualObjectHeader != null && VisualObjectHeader.Length > 0 &&
	                                                                            VideoObjectLayerHeader != null && VideoObjectLayerHeader.Length > 0)
	                        {
	                            BuildConfigData();
	                        }
	                        // Header units are never queued and never produce a frame.
	                        return frame;
	                    }
	
	                default:
	                    {
	                        // 32–47 is the 0x20–0x2F range of video object layer start codes.
	                        if (startCode >= 32 && startCode <= 47)
	                        {
	                            // SPEC - кадр
	                            bool headerChanged = false;
	                            if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, b, c, e))
	                            {
	                                VideoObjectLayerHeader = new byte[e];
	                                Array.Copy(b, c, VideoObjectLayerHeader, 0, e);
	                                headerChanged = true;
	                            }
	
	                            // Пересборка SPEC-кадра
	                            if (headerChanged && SequenceHeader != null && SequenceHeader.Length > 0 &&
	                                                                                VisualObjectHeader != null && VisualObjectHeader.Length > 0 &&
	                                                                                VideoObjectLayerHeader != null && VideoObjectLayerHeader.Length > 0)
	                            {
	                                BuildConfigData();
	                            }
	                            return frame;
	                        }
	
	                        break;
	                    }
	            }
	
	            // Units arriving before all three headers are known are dropped rather than
	            // queued.
	            if (ConfigData == null)
	            {
	                // Нет SPEC Информации
	                return frame;
	            }
	
	            // кадр изображения
	            PendingSegments.Add(new ByteSearch.ByteSegment(b, c, e));
	
	            if (startCode == 182)
	            {
	                // Обработка VOPHeader
	                if (e < 5)
	                {
	                    // Ошибка : Слишком короткий VOP Header кадра изображения (меньше 5 байт)
	                    return frame;
	                }
	
	                // The top two bits of byte 4 give the coding type: 0x00–0x3F gives 0 (I),
	                // 0x40–0x7F gives 1 (P), 0x80–0xBF gives 2 (B) and 0xC0 and above give 3,
	                // which goes to the default case.
	                int codingType = b[c + 4] >> 6;
	                switch (codingType)
	                {
	                    case 1:
	                        {
	                            // P - кадр
	                            if (!AwaitingKeyFrame)
	                            {
	                                RawMPEG4PFrame imgFrame = new RawMPEG4PFrame();
	                                // A P-frame carries no ConfigData, only the queued units.
	                                imgFrame.UndecodedRefData = AssembleFrameData(false);
	                                PendingSegments.Clear();
	                                frame = CheckGovSize(imgFrame);
	                            }
	                            else
	                            {
	                                // P-frames before the first I-frame cannot be decoded, so
	                                // their units are discarded.
	                                PendingSegments.Clear();
	                            }
	
	                            break;
	                        }
	                    case 0:
	                        {
	                            // I-кадр
	                            RawMPEG4IFrame imgFrame = new RawMPEG4IFrame();
	                            // An I-frame gets ConfigData prepended to its bytes and also
	                            // attached through PrepareIFrame, so a decoder can start from it.
	                            imgFrame.UndecodedRefData = AssembleFrameData(true);
	                            frame = PrepareIFrame(imgFrame);
	                            AwaitingKeyFrame = false;
	                            break;
	                        }
	                    case 2:
	                        {
	                            // B-кадр , нельзя обрабатывать.
	                            PendingSegments.Clear();
	                            // The queue is cleared before throwing, so the next call starts
	                            // with an empty frame body.
	                            throw new Exception("Неверный тип КАДРА : тип кадра = B");
	                        }
	                    default:
	                        PendingSegments.Clear();
	                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
	                }
	
	                // This clears the queue on the I-frame path, which does not clear it inside
	                // its own case.
	                PendingSegments.Clear();
	            }
	            return frame;
	        }
	
	        /// <summary>
	        /// It attaches the current ConfigData array itself. BuildConfigData always allocates a
	        /// new array, so frames already emitted keep the configuration they were built with.
	        /// </summary>
	        protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame b)
	        {
	            GovCounter = 0;
	            b.SpecInitData = ConfigData;
	            return b;
	        }
	
	        protected RawMPEG4PFrame CheckGovSize(RawMPEG4PFrame b)
	        {
	            // The counter is incremented before the check: with MaxGovSize 30, the 30th
	            // P-frame passes and the 31st throws. The counter stays above the limit, so every
	            // later P-frame also throws until an I-frame resets it.
	            if (++GovCounter > CameraSettings.MaxGovSize)
	            {
	                throw new ApplicationException(
	                    "Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
	            }
	
	            return b;
	        }
	
	    }
