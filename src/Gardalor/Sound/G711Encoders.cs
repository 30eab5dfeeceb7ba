using System;
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
    /// <summary>
    /// Encodes PCM to G.711 through the native speech codec after resampling to 16-bit mono at the configured rate
    /// (one byte a sample out); output may be cut into portions of a fixed number of bytes.
    /// </summary>
    abstract class G711Encoder : SoundEncoder
    {
        IntPtr _encoderHandle;
        readonly BlocksReader _destBlocksReader;
        readonly SoundResampler _resampler = new SoundResampler();
        readonly int _samplesRate;
        readonly int _desiredPortionSize;

        protected G711Encoder(GStandart standart, int samplesRate, int desiredPortionSize)
        {
            _encoderHandle = SpeechCodecNative.EncoderInit(standart, 64000, GBitOrder.BigEndian);
            if (_encoderHandle == IntPtr.Zero)
                throw new Exception("Не удалось проинициализировать энкодер G.711");
            _samplesRate = samplesRate;
            _desiredPortionSize = desiredPortionSize;
            if (desiredPortionSize != 0)
                _destBlocksReader = new BlocksReader(desiredPortionSize);
        }

        ~G711Encoder()
        {
            Dispose();
        }

        protected abstract RawSoundFrame CreateFrame(byte[] encoded);

        public override RawSoundFrame[] Encode(RawPCMFrame pcmFrame)
        {
            _resampler.SetConversion(pcmFrame.SamplesPerSecond, pcmFrame.BitsPerSample, pcmFrame.Channels, _samplesRate, 16, 1);
            byte[] convertedBuffer;
            _resampler.Convert(((ByteArrayReference)pcmFrame.UndecodedRefData).ReferencedArray(), out convertedBuffer);
            if (convertedBuffer.Length == 0)
                return null;

            byte[] encoded;
            var pinned = GCHandle.Alloc(convertedBuffer, GCHandleType.Pinned);
            try
            {
                IntPtr result;
                int length;
                if (SpeechCodecNative.EncoderGetFrame(_encoderHandle, pinned.AddrOfPinnedObject(), convertedBuffer.Length, out result, out length) != 0)
                    throw new Exception("Не удалось закодировать кадр в G.711");
                encoded = new byte[length];
                Marshal.Copy(result, encoded, 0, length);
            }
            finally
            {
                pinned.Free();
            }

            if (_desiredPortionSize == 0)
                return new[] { CreateFrame(encoded) };
            // Null here means the encoded bytes have not yet filled a whole portion.
            var portions = _destBlocksReader.ProcessDataBlockByBlock(encoded);
            if (portions == null)
                return null;
            var frames = new RawSoundFrame[portions.Length];
            for (var i = 0; i < portions.Length; i++)
                frames[i] = CreateFrame(portions[i]);
            return frames;
        }

        public override int GetPortionLengthMs()
        {
            // One byte a sample: 160 bytes at 8000 Hz are 20 ms.
            return _desiredPortionSize * 1000 / _samplesRate;
        }

        public override void Dispose()
        {
            if (_encoderHandle != IntPtr.Zero)
            {
                SpeechCodecNative.EncoderFinalize(_encoderHandle);
                _encoderHandle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }

    class G711UEncoder : G711Encoder
    {
        public G711UEncoder(int samplesRate, int desiredPortionSize)
            : base(GStandart.G711U, samplesRate, desiredPortionSize)
        {
        }

        protected override RawSoundFrame CreateFrame(byte[] encoded)
        {
            return new RawG711UFrame(encoded.ToReferencedBytes());
        }
    }

    class G711AEncoder : G711Encoder
    {
        public G711AEncoder(int samplesRate, int desiredPortionSize)
            : base(GStandart.G711A, samplesRate, desiredPortionSize)
        {
        }

        protected override RawSoundFrame CreateFrame(byte[] encoded)
        {
            return new RawG711AFrame(encoded.ToReferencedBytes());
        }
    }
}
