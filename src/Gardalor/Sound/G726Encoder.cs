/*
 * Encodes PCM frames into G726 frames through a native encoder handle opened in the constructor.
 * Each Encode call resamples the input to 16-bit mono at the configured rate, feeds it through a
 * fixed-size block reader, sends the resulting buffer to the native encoder and copies the output
 * into managed memory. Output comes back as one frame or, when a portion size is set, split by a
 * second block reader.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;
using Gardalor.Util;

namespace Gardalor.Sound {
    class G726Encoder : SoundEncoder {
        const int FrameSize = 8;

        nint _encoderHandle = IntPtr.Zero;

        readonly int _bitrate;
        readonly GBitOrder _bitOrder;
        readonly BlocksReader _destBlocksReader;
        /// <summary>
        /// Blocks of FrameSize * 2 = 16 bytes, which at the resampler's 16-bit mono output is 8
        /// samples.
        /// </summary>
        readonly BlocksReader _blockedReader = new BlocksReader(FrameSize * 2);
        readonly SoundResampler _resampler = new SoundResampler();
        readonly int _desiredPortionSize;
        readonly int _samplesRate;

        public G726Encoder(int bitrate, GBitOrder bitOrder, int samplesRate = 8000, int desiredPortionSize = 0) {
            _encoderHandle = SpeechCodecNative.EncoderInit(GStandart.G726, bitrate, bitOrder);
            if (_encoderHandle == IntPtr.Zero)
                throw new Exception("Не удалось проинциализировать энкодер G.726");

            _bitrate = bitrate;
            _bitOrder = bitOrder;

            _samplesRate = samplesRate;

            _desiredPortionSize = desiredPortionSize;
            // With a portion size of 0 no second reader is created and Encode returns the whole
            // encoded buffer as one frame.
            if (desiredPortionSize != 0)
                _destBlocksReader = new BlocksReader(desiredPortionSize);
        }

        ~G726Encoder() {
            Dispose();
        }

        public override RawSoundFrame[] Encode(RawPCMFrame pcmFrame) {
            _resampler.SetConversion(pcmFrame.SamplesPerSecond, pcmFrame.BitsPerSample, pcmFrame.Channels,
                _samplesRate, 16, 1);

            byte[] convertedBuffer;
            _resampler.Convert(((ByteArrayReference)pcmFrame.UndecodedRefData).ReferencedArray(), out convertedBuffer);

            var buffer = _blockedReader.ProcessData(convertedBuffer);

            // A null from the block reader makes Encode return null without calling the native
            // encoder.
            if (buffer == null) return null;

            //Прояем память
            var pinedArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try {
                //Получаем адрес закрепленной области в памяти
                var mem = pinedArray.AddrOfPinnedObject();
                nint dstPtr;
                int length;

                //Обращаемся к функции кодирования
                //PCM -> G.726
                if (SpeechCodecNative.EncoderGetFrame(_encoderHandle, mem, buffer.Length, out dstPtr, out length) != 0)
                    throw new Exception("Не удалось закодировать кадр в G.726 ");

                var resultBuffer = new byte[length];

                // Copied into a managed array so the returned frames do not point at native
                // memory.
                Marshal.Copy(dstPtr, resultBuffer, 0, length);

                if (_desiredPortionSize == 0)
                    return new RawSoundFrame[] {
                        new RawG726Frame(resultBuffer.ToReferencedBytes(), _bitrate, _bitOrder)
                    };
                else {
                    var resultBuffers = _destBlocksReader.ProcessDataBlockByBlock(resultBuffer);
                    if (resultBuffers != null) {
                        var frames = new RawSoundFrame[resultBuffers.Length];
                        for (var i = 0; i < resultBuffers.Length; i++) {
                            frames[i] = new RawG726Frame(resultBuffers[i].ToReferencedBytes(), _bitrate, _bitOrder);
                        }
                        return frames;
                    } else return null;
                }
            } finally {
                // Freed in finally so the pin is released even when encoding throws.
                pinedArray.Free();
            }
        }

        /// <summary>
        /// Example: portion 320 bytes, bitrate 32000, rate 8000 gives 320*8*1000/32000/1 = 80 ms;
        /// at rate 16000 the last divisor is 2, giving 40. Integer division means rates below 8000
        /// make that divisor 0.
        /// </summary>
        public override int GetPortionLengthMs() {
            return _desiredPortionSize * 8 * 1000 / _bitrate / (_samplesRate / 8000);
        }

        public override void Dispose() {
            // Zeroing the handle makes repeated calls, including the one from the finalizer, skip
            // EncoderFinalize.
            if (_encoderHandle != IntPtr.Zero) {
                SpeechCodecNative.EncoderFinalize(_encoderHandle);
                _encoderHandle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
