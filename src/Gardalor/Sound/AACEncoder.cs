using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
    /// <summary>
    /// Encodes PCM to AAC LC through the native AAC codec after resampling to 16-bit at the configured rate and
    /// channels. The codec takes 1024 samples a channel at a time and gives one access unit for each (none while it
    /// fills its delay); an access unit is never cut, so each is one portion, whatever portion size the settings give.
    /// </summary>
    class AACEncoder : SoundEncoder
    {
        const int SamplesPerAccessUnit = 1024;

        IntPtr _encoderHandle;
        readonly AACFormat _format;
        readonly BlocksReader _inputBlocks;
        readonly SoundResampler _resampler = new SoundResampler();

        public AACEncoder(int bitrate, int samplesRate, int channels, int desiredPortionSize)
        {
            _format = new AACFormat(AACProfile.LC, bitrate, 16, samplesRate, channels);
            int inputFrameSize;
            _encoderHandle = AacCodecNative.encoder_init(_format, out inputFrameSize);
            if (_encoderHandle == IntPtr.Zero)
                throw new Exception("Не удалось проинициализировать энкодер AAC");
            _inputBlocks = new BlocksReader(inputFrameSize);
        }

        ~AACEncoder()
        {
            Dispose();
        }

        public override RawSoundFrame[] Encode(RawPCMFrame pcmFrame)
        {
            _resampler.SetConversion(pcmFrame.SamplesPerSecond, pcmFrame.BitsPerSample, pcmFrame.Channels,
                _format.samplerate, 16, _format.channels);
            byte[] convertedBuffer;
            _resampler.Convert(((ByteArrayReference)pcmFrame.UndecodedRefData).ReferencedArray(), out convertedBuffer);
            var blocks = _inputBlocks.ProcessDataBlockByBlock(convertedBuffer);
            if (blocks == null)
                return null;

            var frames = new List<RawSoundFrame>();
            foreach (var block in blocks)
            {
                var pinned = GCHandle.Alloc(block, GCHandleType.Pinned);
                try
                {
                    IntPtr result;
                    int length;
                    if (AacCodecNative.EncoderGetFrame(_encoderHandle, pinned.AddrOfPinnedObject(), out result, out length) != 0)
                        throw new Exception("Не удалось закодировать кадр в AAC");
                    if (length == 0)
                        continue;
                    var accessUnit = new byte[length];
                    Marshal.Copy(result, accessUnit, 0, length);
                    frames.Add(new RawAACFrame(accessUnit.ToReferencedBytes(), AACProfile.LC, _format.samplerate, 16, _format.channels, 0));
                }
                finally
                {
                    pinned.Free();
                }
            }
            return frames.Count == 0 ? null : frames.ToArray();
        }

        public override int GetPortionLengthMs()
        {
            // One access unit: 1024 samples at 16000 Hz are 64 ms.
            return SamplesPerAccessUnit * 1000 / _format.samplerate;
        }

        public override void Dispose()
        {
            if (_encoderHandle != IntPtr.Zero)
            {
                AacCodecNative.EncoderFinalize(_encoderHandle);
                _encoderHandle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
