/*
 * Rebuilds whole MPEG-4 Visual frames from packets whose fourth byte is read as the start-code
 * value. ParsePacket stores the three configuration headers and joins them into codecConfig once
 * all are present. Every other packet is queued until one with start-code byte 182 arrives and
 * closes the frame. AssembleFrame then copies the queue into a pooled buffer, as a key frame
 * prefixed with codecConfig or as a P-frame. ProcessPacket hands each finished frame to
 * FrameReceived; P-frames are dropped until a key frame arrives, and CheckGovSize bounds how many
 * may follow one key frame.
 */
using Gardalor.Frames.Video;
using System;
using Gardalor.Frames;

namespace CameraStreaming
{
    public class Mpeg4FrameAssembler
    {
        public delegate void FrameHandler(RawMPEG4Frame frame);

        /// <summary>
        /// Supplies the buffer objects that AssembleFrame wraps the joined bytes in.
        /// </summary>
        protected DeviceEvents.FrameBufferPool bufferPool;

        /// <summary>
        /// A handler must be attached before the first frame completes: ProcessPacket invokes it
        /// directly, and invoking a null delegate throws NullReferenceException.
        /// </summary>
        public Mpeg4FrameAssembler.FrameHandler FrameReceived;

        /// <summary>
        /// Null until all three headers have been seen non-empty; while null, ParsePacket drops
        /// every non-header packet.
        /// </summary>
        protected byte[] codecConfig;

        protected RawFrame[] frameBuffer;

        protected long lastTimestamp;

        protected long baseTimestamp;

        protected long durationTicks;

        /// <summary>
        /// Counts P-frames emitted since the last key frame; MarkKeyFrame resets it and
        /// CheckGovSize increments and checks it.
        /// </summary>
        protected long govFrameCount;

        protected byte[] vosHeader;

        protected byte[] visualObjectHeader;

        protected byte[] videoObjectLayerHeader;

        /// <summary>
        /// True until the first key frame and again after Reset; while set, P-frames are discarded,
        /// since they would arrive with no preceding key frame.
        /// </summary>
        protected bool waitingForKeyFrame = true;

        /// <summary>
        /// Fragments of the frame being gathered, in arrival order; the closing 182 packet is added
        /// last, and the list is emptied once that frame is handled.
        /// </summary>
        protected System.Collections.Generic.List<StreamHelpers.ByteSearch.FrameFragment> pendingPackets = new System.Collections.Generic.List<StreamHelpers.ByteSearch.FrameFragment> ();

        public Mpeg4FrameAssembler()
        {
            bufferPool = StreamHelpers.BufferFactory.GetInstance().CreatePool(16777216L, 524288);
            frameBuffer = new RawFrame[512];
        }

        /// <summary>
        /// Also drops the stored headers and codecConfig, so after a reset nothing is emitted until
        /// all three headers arrive again, followed by a key frame.
        /// </summary>
        public virtual void Reset()
        {
            waitingForKeyFrame = true;
            vosHeader = null;
            visualObjectHeader = null;
            videoObjectLayerHeader = null;
            codecConfig = null;
            pendingPackets.Clear();
        }

        private void BuildCodecConfig()
        {
            // Layout is the start-code-176 header, then the 181 header, then the 32–47 header,
            // each copied whole.
            codecConfig = new byte[vosHeader.Length + visualObjectHeader.Length + videoObjectLayerHeader.Length];
            System.Buffer.BlockCopy(vosHeader, 0, codecConfig, 0, vosHeader.Length);
            System.Buffer.BlockCopy(visualObjectHeader, 0, codecConfig, vosHeader.Length, visualObjectHeader.Length);
            System.Buffer.BlockCopy(videoObjectLayerHeader, 0, codecConfig, vosHeader.Length + visualObjectHeader.Length, videoObjectLayerHeader.Length);
        }

        private DeviceEvents.FrameBuffer AssembleFrame(bool includeCodecConfig)
        {
            int totalLength = 0;
            if (includeCodecConfig)
            {
                totalLength += codecConfig.Length;
            }
            foreach (StreamHelpers.ByteSearch.FrameFragment current in pendingPackets)
            {
                totalLength += current.Length;
            }
            // Example: a 30-byte codecConfig with fragments of 100 and 50 bytes gives a 180-byte
            // array, the fragments landing at offsets 30 and 130; without the config the same
            // fragments fill 150 bytes.
            byte[] data = new byte[totalLength];
            int position = 0;
            if (includeCodecConfig)
            {
                System.Buffer.BlockCopy(codecConfig, 0, data, position, codecConfig.Length);
                position += codecConfig.Length;
            }
            foreach (StreamHelpers.ByteSearch.FrameFragment current2 in pendingPackets)
            {
                System.Buffer.BlockCopy(current2.Data, current2.Offset, data, position, current2.Length);
                position += current2.Length;
            }
            return bufferPool.CreateBuffer(data);
        }

        public void ProcessPacket(byte[] packet, int offset, int length, System.Guid sourceId, ref long timestamp)
        {
            RawMPEG4Frame rawMPEG4Frame = ParsePacket(packet, offset, length, sourceId, ref timestamp);
            if (rawMPEG4Frame != null)
            {
                FrameReceived(rawMPEG4Frame);
            }
        }

        protected RawMPEG4Frame ParsePacket(byte[] packet, int offset, int length, System.Guid sourceId, ref long timestamp)
        {
            RawMPEG4Frame result = null;
            // Returns null for a null packet, a length below the four start-code bytes, or a range
            // running past the array end.
            if (packet == null || length < 4 || packet.Length - offset < length)
            {
                return result;
            }
            int startCode = (int)packet[offset + 3];
            // Bytes 176 and 181 and the range 32 to 47 are the three configuration headers handled
            // after this block; everything else is frame data.
            if (startCode != 176 && startCode != 181 && (startCode < 32 || startCode > 47))
            {
                if (codecConfig == null)
                {
                    return result;
                }
                pendingPackets.Add(new StreamHelpers.ByteSearch.FrameFragment(packet, offset, length));
                if (startCode == 182)
                {
                    if (length < 5)
                    {
                        return result;
                    }
                    // The top two bits of the byte after the start code give the coding type: 0
                    // builds a key frame, 1 a P-frame, 2 throws as a B-frame and 3 throws as an
                    // unknown type. For example 0x40 gives 1.
                    int frameType = (int)(packet[offset + 4] >> 6);
                    if (frameType != 0)
                    {
                        if (frameType != 1)
                        {
                            if (frameType != 2)
                            {
                                throw new Exception("Invalid frame type (frame is not I, P, B, S)");
                            }
                            throw new Exception("Invalid frame type: frame type = b");
                        }
                        else if (!waitingForKeyFrame)
                        {
                            RawMPEG4PFrame rawMPEG4PFrame = new RawMPEG4PFrame();
                            rawMPEG4PFrame.UndecodedRefData = AssembleFrame(false);
                            result = CheckGovSize(rawMPEG4PFrame);
                        }
                        else
                        {
                            // Data gathered before the first key frame is thrown away so it cannot
                            // be prepended to a later frame.
                            pendingPackets.Clear();
                        }
                    }
                    else
                    {
                        RawMPEG4IFrame rawMPEG4IFrame = new RawMPEG4IFrame();
                        rawMPEG4IFrame.UndecodedRefData = AssembleFrame(true);
                        result = MarkKeyFrame(rawMPEG4IFrame);
                        // Cleared only after the key frame is built, so every P-frame after it is
                        // emitted.
                        waitingForKeyFrame = false;
                    }
                    pendingPackets.Clear();
                }
                return result;
            }
            bool headerChanged = false;
            if (startCode == 176)
            {
                // A header is replaced only when its bytes differ from the stored copy, so a
                // repeated identical header causes no rebuild.
                if (!StreamHelpers.ByteSearch.RangesEqual(vosHeader, 0, (vosHeader != null) ? vosHeader.Length : 0, packet, offset, length))
                {
                    vosHeader = new byte[length];
                    System.Array.Copy(packet, offset, vosHeader, 0, length);
                    headerChanged = true;
                }
            }
            else if (startCode == 181)
            {
                if (!StreamHelpers.ByteSearch.RangesEqual(visualObjectHeader, 0, (visualObjectHeader != null) ? visualObjectHeader.Length : 0, packet, offset, length))
                {
                    visualObjectHeader = new byte[length];
                    System.Array.Copy(packet, offset, visualObjectHeader, 0, length);
                    headerChanged = true;
                }
            }
            else if (!StreamHelpers.ByteSearch.RangesEqual(videoObjectLayerHeader, 0, (videoObjectLayerHeader != null) ? videoObjectLayerHeader.Length : 0, packet, offset, length))
            {
                videoObjectLayerHeader = new byte[length];
                System.Array.Copy(packet, offset, videoObjectLayerHeader, 0, length);
                headerChanged = true;
            }
            // Until all three are present and non-empty, codecConfig keeps its previous value,
            // which is null after construction or Reset.
            if (headerChanged && vosHeader != null && visualObjectHeader != null && videoObjectLayerHeader != null && vosHeader.Length != 0 && visualObjectHeader.Length != 0 && videoObjectLayerHeader.Length != 0)
            {
                BuildCodecConfig();
            }
            return result;
        }

        protected RawMPEG4IFrame MarkKeyFrame(RawMPEG4IFrame frame)
        {
            govFrameCount = 0L;
            frame.SpecInitData = codecConfig;
            return frame;
        }

        protected RawMPEG4PFrame CheckGovSize(RawMPEG4PFrame frame)
        {
            long count = govFrameCount + 1L;
            govFrameCount = count;
            // Example: with MaxGovSize 30 the thirtieth P-frame after a key frame passes and the
            // thirty-first throws; the count persists across calls until the next key frame.
            if (count > StreamHelpers.AlarmTriggerSink.MaxGovSize)
            {
                throw new System.ApplicationException("Too large gov size (more " + StreamHelpers.AlarmTriggerSink.MaxGovSize + "), reduce the size of the GOV in the camera setting.");
            }
            return frame;
        }
    }
}
