using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Frames;
using DeviceEvents;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using StreamHelpers;

namespace CameraStreaming
{
    public class H264FrameParser
    {
        protected FrameBufferPool BufferPool;

        public delegate void FrameReceivedHandler(RawH264Frame _frame);
        public FrameReceivedHandler FrameReceived;

        protected bool WaitingForKeyFrame = true;

        /// <summary>
        /// The SPS bytes followed by the PPS bytes, both exactly as received with their prefixes,
        /// set only after PpsState accepts them.
        /// </summary>
        protected byte[] ParameterSets;

        protected RawFrame[] RecentFrames;

        protected NalUnitDecoder SpsState = new NalUnitDecoder();

        protected NalUnitDecoder PpsState = new NalUnitDecoder();

        protected long BaseTimestamp;

        protected long LastTimestamp;

        protected long ByteCounter;

        protected long GovCounter;

        /// <summary>
        /// Collects the fragments of the frame being built, and is cleared after each assembly.
        /// </summary>
        private FrameBuffer frameBuffer = new FrameBuffer();

        private int lastFrameNumber;

        private int sliceCounter;

        private byte[] sps;

        private byte[] pps;

        /// <summary>
        /// Number of leading bytes of the current unit to leave out of the stored segment, chosen
        /// per NAL type.
        /// </summary>
        private int payloadOffset;

        /// <summary>
        /// Set for the first FU fragment, whose segment is not preceded by a prefix of its own.
        /// </summary>
        private bool insertStartCode;

        private int frameNumber;

        /// <summary>
        /// NalSliceType stays -1 until a slice header has been read into it by reference.
        /// </summary>
        public class FrameBuffer
        {
            public byte[] SpecInitData;

            public List<ByteSearch.FrameFragment> Segments = new List<ByteSearch.FrameFragment>();

            public int NalSliceType = -1;

            public FrameBuffer()
            {
            }

            public FrameBuffer(byte[] specInitData)
            {
                this.SpecInitData = specInitData;
            }
        }

        public H264FrameParser()
        {
            this.BufferPool = BufferFactory.GetInstance().CreatePool(16777216L, 524288);
            this.RecentFrames = new RawFrame[512];
        }

        public void Reset()
        {
            this.WaitingForKeyFrame = true;
            this.sps = null;
            this.pps = null;
            this.ParameterSets = null;
            this.SpsState = new NalUnitDecoder();
            this.frameBuffer = new FrameBuffer();
        }

        /// <summary>
        /// The NAL type is the low five bits of the header byte, for example 0x67 &amp; 0x1F = 7
        /// (SPS) and 0x65 &amp; 0x1F = 5 (IDR slice).
        /// </summary>
        protected int GetNalUnitType(byte[] data, int index)
        {
            return data[index] & 0x1f;
        }

        private void BuildParameterSets()
        {
            byte[] array = new byte[this.sps.Length + this.pps.Length];
            Buffer.BlockCopy(this.sps, 0, array, 0, this.sps.Length);
            Buffer.BlockCopy(this.pps, 0, array, this.sps.Length, this.pps.Length);
            // The joined bytes are published only when PpsState.Parse returns 0, and the current
            // frameBuffer receives them at once so the frame being built can still be assembled.
            if (this.PpsState.Parse(array) == 0)
            {
                this.ParameterSets = array;
                this.frameBuffer.SpecInitData = this.ParameterSets;
                this.SpsState.Parse(this.ParameterSets);
            }
        }

        /// <summary>
        /// Frames are given up with a warning when no slice type was read or no parameter sets are
        /// known.
        /// </summary>
        protected void AssembleFrame(FrameBuffer buffer, Guid channelId, ref long counter)
        {
            if (buffer.NalSliceType == -1)
            {
                Logger.Warn("frameBuffer.NALsliceType == -1");
                return;
            }
            if (buffer.SpecInitData == null)
            {
                Logger.Warn("frameBuffer.SpecInitData == null");
                return;
            }
            H264_FrameTypes hH264_FrameTypes = NalUnitDecoder.ToFrameType(buffer.NalSliceType);
            int num = 0;
            if (hH264_FrameTypes == H264_FrameTypes.I)
            {
                num += buffer.SpecInitData.Length;
            }
            foreach (ByteSearch.FrameFragment fragment in buffer.Segments)
            {
                num += fragment.Length;
            }
            byte[] array = null;
            array = new byte[num];
            int num2 = 0;
            if (hH264_FrameTypes == H264_FrameTypes.I)
            {
                Buffer.BlockCopy(buffer.SpecInitData, 0, array, num2, buffer.SpecInitData.Length);
                num2 += buffer.SpecInitData.Length;
            }
            foreach (ByteSearch.FrameFragment fragment2 in buffer.Segments)
            {
                Buffer.BlockCopy(fragment2.Data, fragment2.Offset, array, num2, fragment2.Length);
                num2 += fragment2.Length;
            }
            RawH264Frame rawH264Frame = null;
            switch (hH264_FrameTypes)
            {
                case H264_FrameTypes.P:
                    {
                        if (!this.WaitingForKeyFrame)
                        {
                            RawH264PFrame pFrame = new RawH264PFrame(this.BufferPool.Wrap(array));
                            // Counts the frame toward the GOV limit, which throws when the limit
                            // is passed.
                            rawH264Frame = this.CheckGovSize(pFrame);
                        }
                        break;
                    }
                case H264_FrameTypes.I:
                    {
                        RawH264IFrame iFrame = new RawH264IFrame(this.BufferPool.Wrap(array));
                        rawH264Frame = this.ApplyParameterSets(iFrame);
                        this.WaitingForKeyFrame = false;
                        break;
                    }
                case H264_FrameTypes.B:
                    {
                        throw new Exception("Invalid frame type: frame type = b");
                    }
                default:
                    {
                        throw new Exception("Invalid frame type (frame is not I, P, B)");
                    }
            }
            if (rawH264Frame != null)
            {
                this.FrameReceived(rawH264Frame);
            }
        }

        public void ProcessNalUnit(byte[] data, int offset, int length, bool isLastPacket, Guid channelId, ref long counter)
        {
            // The header byte sits at offset + 4, so anything shorter than five bytes or running
            // past the array is ignored.
            if (data == null || length < 5 || data.Length - offset < length)
            {
                return;
            }
            // Both are reset on every call, so only an FU start fragment asks for a prefix and
            // single slices keep their own received prefix.
            this.payloadOffset = 0;
            this.insertStartCode = false;
            int num = this.GetNalUnitType(data, offset + 4);
            if (num == 7 || num == 8)
            {
                bool flag = false;
                if (num == 7)
                {
                    // A new SPS or PPS is copied only when its bytes differ from the cached one,
                    // so repeated identical sets do not rebuild ParameterSets.
                    if (!ByteSearch.AreEqual(this.sps, 0, (this.sps == null) ? 0 : this.sps.Length, data, offset, length))
                    {
                        this.sps = new byte[length];
                        Array.Copy(data, offset, this.sps, 0, length);
                        flag = true;
                    }
                }
                else if (!ByteSearch.AreEqual(this.pps, 0, (this.pps == null) ? 0 : this.pps.Length, data, offset, length))
                {
                    this.pps = new byte[length];
                    Array.Copy(data, offset, this.pps, 0, length);
                    flag = true;
                }
                // A rebuild happens only when one of the two changed and both are non-empty.
                if (flag && this.sps != null && this.pps != null && this.sps.Length != 0 && this.pps.Length != 0)
                {
                    if (this.ParameterSets == null)
                    {
                        this.BuildParameterSets();
                    }
                    else
                    {
                        this.BuildParameterSets();
                    }
                }
                return;
            }
            // Slices are dropped until the parameter sets have made SpsState ready.
            if (!this.SpsState.IsReady())
            {
                return;
            }
            // Single IDR (5) or non-IDR (1) slices read the slice type and frame number from their
            // own header and are stored whole, prefix included.
            if (num == 5 || num == 1)
            {
                this.SpsState.ReadSliceHeader(data, offset + 4, ref this.frameBuffer.NalSliceType, ref this.frameNumber);
                this.payloadOffset = 0;
            }
            else if (num == 6)
            {
                // SEI units (type 6) are dropped without a warning.
                return;
            }
            else if (num == 0 || num == 2 || num == 3 || num == 4 || (num >= 9 && num <= 23))
            {
                Logger.Warn("H.264 WARNING: Nalunit came with the type = " + num);
                return;
            }
            else if (num == 28)
            {
                if (data.Length - offset < 6)
                {
                    return;
                }
                // FU-A start bit is set: the original NAL header is rebuilt in the caller's buffer
                // at offset + 5 from the F/NRI bits of the FU indicator (& 0xE0) and the type bits
                // of the FU header (& 0x1F), and a prefix is inserted before it.
                if ((data[offset + 5] & 128) == 128)
                {
                    this.SpsState.ReadSliceHeader(data, offset + 5, ref this.frameBuffer.NalSliceType, ref this.frameNumber);
                    this.payloadOffset = 5;
                    data[offset + 5] = (byte)((data[offset + 4] & 224) + (data[offset + 5] & 31));
                    this.insertStartCode = true;
                }
                else if ((data[offset + 5] & 64) == 64)
                {
                    // Middle and end FU-A fragments skip the prefix, FU indicator and FU header,
                    // so the payload is appended directly to the previous fragment.
                    this.payloadOffset = 6;
                }
                else
                {
                    this.payloadOffset = 6;
                }
            }
            else if (num == 24)
            {
                // STAP-A units start after the prefix and the one-byte STAP header, and each one
                // carries a two-byte big-endian size, for example 0x01 0x2C gives 300.
                int i = offset + 5;
                while (i + 2 <= offset + length)
                {
                    ushort num2 = (ushort)((int)data[i + 1] | (int)data[i] << 8);
                    i += 2;
                    // Stops when a declared size runs past the end of the packet.
                    if ((int)num2 > offset + length - i)
                    {
                        break;
                    }
                    // Each unit is copied behind a 00 00 00 01 prefix and fed back through this
                    // method, so SPS, PPS and slices inside the aggregate are handled like single
                    // units.
                    byte[] array = new byte[(int)(num2 + 4)];
                    array[3] = 1;
                    Buffer.BlockCopy(data, i, array, 4, (int)num2);
                    this.ProcessNalUnit(array, 0, array.Length, isLastPacket, channelId, ref counter);
                    i += (int)num2;
                }
                return;
            }
            else if (num == 29)
            {
                if (data.Length - offset < 6)
                {
                    return;
                }
                // FU-B carries a two-byte DON after the FU header, so the rebuilt header and the
                // payload start at offset + 7.
                if ((data[offset + 5] & 128) == 128)
                {
                    data[offset + 7] = (byte)((data[offset + 4] & 224) + (data[offset + 5] & 31));
                    this.SpsState.ReadSliceHeader(data, offset + 7, ref this.frameBuffer.NalSliceType, ref this.frameNumber);
                    this.insertStartCode = true;
                    this.payloadOffset = 7;
                }
                else if ((data[offset + 5] & 64) == 64)
                {
                    this.payloadOffset = 7;
                }
                else
                {
                    this.payloadOffset = 7;
                }
            }
            else if (num == 25)
            {
                // STAP-B skips a two-byte DON in addition to the STAP header before the first size
                // field.
                int i = offset + 7;
                while (i + 2 <= offset + length)
                {
                    ushort num3 = (ushort)((int)data[i + 1] | (int)data[i] << 8);
                    i += 2;
                    if ((int)num3 > offset + length - i)
                    {
                        break;
                    }
                    byte[] array2 = new byte[(int)(num3 + 4)];
                    array2[3] = 1;
                    Buffer.BlockCopy(data, i, array2, 4, (int)num3);
                    this.ProcessNalUnit(array2, 0, array2.Length, isLastPacket, channelId, ref counter);
                    i += (int)num3;
                }
                return;
            }
            // The four-byte prefix becomes its own segment ahead of the rebuilt header.
            if (this.insertStartCode)
            {
                this.frameBuffer.Segments.Add(new ByteSearch.FrameFragment(new byte[]
                {
                    0,
                    0,
                    0,
                    1
                }, 0, 4));
            }
            this.frameBuffer.Segments.Add(new ByteSearch.FrameFragment(data, offset + this.payloadOffset, length - this.payloadOffset));
            this.lastFrameNumber = this.frameNumber;
            // The segments are cleared in finally, so an exception during assembly does not carry
            // stale fragments into the next frame.
            if (isLastPacket)
            {
                try
                {
                    this.AssembleFrame(this.frameBuffer, channelId, ref counter);
                }
                finally
                {
                    this.frameBuffer.Segments.Clear();
                }
            }
        }

        /// <summary>
        /// Emits whatever has piled up without waiting for a last-packet mark, but only if
        /// parameter sets are known.
        /// </summary>
        public void Flush(Guid channelId, ref long counter)
        {
            if (this.frameBuffer.Segments.Count < 1 || this.frameBuffer.SpecInitData == null)
            {
                return;
            }
            this.AssembleFrame(this.frameBuffer, channelId, ref counter);
            this.frameBuffer.Segments.Clear();
        }

        protected RawH264IFrame ApplyParameterSets(RawH264IFrame frame)
        {
            this.GovCounter = 0L;
            frame.SpecInitData = this.ParameterSets;
            return frame;
        }

        protected RawH264PFrame CheckGovSize(RawH264PFrame frame)
        {
            long num = this.GovCounter + 1L;
            this.GovCounter = num;
            if (num > (long)((ulong)AlarmTriggerSink.MaxGovSize))
            {
                throw new ApplicationException("Too large gov size (more " + AlarmTriggerSink.MaxGovSize.ToString() + "), reduce the size of the GOV in the camera setting.");
            }
            return frame;
        }
        /// <summary>
        /// Splits at three-byte 00 00 01 start codes and adds a leading zero so that each piece
        /// begins with 00 00 00 01. For example, 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00 01 67
        /// AA and 00 00 00 01 68 BB, and any bytes before the first start code are dropped.
        /// </summary>
        public static List<byte[]> SplitNalUnits(byte[] data)
        {
            byte[] startCode = new byte[] { 0, 0, 1 };
            var ret = new List<byte[]>(4);
            if ((data == null) || (startCode == null) || (data.Length < 1) || (startCode.Length < 1)) return ret;
            int pos1 = ByteSearch.IndexOf(data, startCode, 0, data.Length);
            while (pos1 >= 0)
            {
                if (pos1 + startCode.Length > data.Length) break;
                int pos2 = ByteSearch.IndexOf(data, startCode, pos1 + startCode.Length, data.Length - pos1 - startCode.Length);
                if (pos2 > 0)
                {
                    byte[] newArray = new byte[pos2 - pos1 + 1];
                    newArray[0] = 0;
                    Buffer.BlockCopy(data, pos1, newArray, 1, newArray.Length - 1);
                    ret.Add(newArray);
                }
                else
                {
                    // When no further start code is found, the last piece runs to the end of the
                    // data and pos2 = -1 ends the loop.
                    byte[] newArray = new byte[data.Length - pos1 + 1];
                    newArray[0] = 0;
                    Buffer.BlockCopy(data, pos1, newArray, 1, newArray.Length - 1);
                    ret.Add(newArray);
                }
                pos1 = pos2;
            }
            return ret;
        }
    }
}
