/*
 * Converts PCM frames to a sample rate, bit depth and channel count chosen at construction. Each
 * Encode call resamples the input and returns it either as one frame or, when a portion size is
 * set, as the blocks a BlocksReader hands back, or null when it hands back none. No native
 * resources are held, so Dispose does nothing.
 */
using Gardalor.Frames.Sound;
using Gardalor.Util;

namespace Gardalor.Sound {
    class PCMEncoder : SoundEncoder {
        readonly BlocksReader _destBlocksReader;
        readonly SoundResampler _resampler = new SoundResampler();
        readonly int _desiredPortionSize;
        readonly int _sampleRate;
        readonly int _bitsPerSample;
        readonly int _channels;

        public PCMEncoder(int sampleRate, int bitsPerSample, int channels, int desiredPortionSize = 0)
        {
            _sampleRate = sampleRate;
            _bitsPerSample = bitsPerSample;
            _channels = channels;
            _desiredPortionSize = desiredPortionSize;
            if (desiredPortionSize != 0)
                _destBlocksReader = new BlocksReader(desiredPortionSize);
        }


        public override RawSoundFrame[]  Encode(RawPCMFrame pcmFrame)
        {
            _resampler.SetConversion(pcmFrame.SamplesPerSecond, pcmFrame.BitsPerSample, pcmFrame.Channels,
                _sampleRate, _bitsPerSample, _channels);

            byte[] convertedBuffer;
            _resampler.Convert(((ByteArrayReference)pcmFrame.UndecodedRefData).ReferencedArray(), out convertedBuffer);

            // The frame's format is read from the resampler's destination values rather than the
            // constructor fields, and GBitOrder.Msb is passed for every frame.
            if (_desiredPortionSize == 0) {
                return new RawSoundFrame[] {
                    new RawPCMFrame(convertedBuffer.ToReferencedBytes(), _resampler.DestSamplesRate,
                    _resampler.DestBitsPerSample, _resampler.DestChannels, GBitOrder.Msb)
                };
            } else {
                var resultBuffers = _destBlocksReader.ProcessDataBlockByBlock(convertedBuffer);
                if (resultBuffers != null) {
                    var frames = new RawSoundFrame[resultBuffers.Length];
                    for (var i = 0; i < resultBuffers.Length; i++) {
                        frames[i] = new RawPCMFrame(resultBuffers[i].ToReferencedBytes(), 
                            _resampler.DestSamplesRate,
                            _resampler.DestBitsPerSample, 
                            _resampler.DestChannels, 
                            GBitOrder.Msb
                        );
                    }
                    return frames;
                } else
                    return null;
            }

        }

        public override void Dispose() {
        }

        public override int GetPortionLengthMs()
        {
            // Bytes per second is rate * channels * bits / 8; for 8000 Hz, 1 channel and 16 bits
            // that is 16000, so a 320-byte portion gives 320000 / 16000 = 20 ms. Integer division
            // truncates, and a portion size of 0 gives 0.
            return _desiredPortionSize * 1000 / (_sampleRate * _channels * _bitsPerSample / 8);
        }
    }
}
