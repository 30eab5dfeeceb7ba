using System;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
    /// <summary>
    /// Encodes PCM to IMA (DVI) ADPCM at 8 kHz mono, one 4-bit code a sample (the inverse of IMADecoder); the predictor
    /// and step index carry on from one call to the next. With GBitOrder.LittleEndian the first code of a byte goes
    /// into its low 4 bits, else into the high ones. Output may be cut into portions of a fixed number of bytes.
    /// </summary>
    class IMAEncoder : SoundEncoder
    {
        const int SamplesRate = 8000;

        static readonly int[] StepSizes =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97,
            107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428,
            4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350,
            22385, 24623, 27086, 29794, 32767
        };
        static readonly int[] IndexChanges = { -1, -1, -1, -1, 2, 4, 6, 8 };

        readonly GBitOrder _bitOrder;
        readonly int _desiredPortionSize;
        readonly BlocksReader _destBlocksReader;
        // Two samples make one byte: an odd last sample waits for the next call.
        readonly BlocksReader _samplePairs = new BlocksReader(4);
        readonly SoundResampler _resampler = new SoundResampler();
        int _predictor;
        int _stepIndex;

        public IMAEncoder(GBitOrder bitOrder, int desiredPortionSize)
        {
            _bitOrder = bitOrder;
            _desiredPortionSize = desiredPortionSize;
            if (desiredPortionSize != 0)
                _destBlocksReader = new BlocksReader(desiredPortionSize);
        }

        public override RawSoundFrame[] Encode(RawPCMFrame pcmFrame)
        {
            _resampler.SetConversion(pcmFrame.SamplesPerSecond, pcmFrame.BitsPerSample, pcmFrame.Channels, SamplesRate, 16, 1);
            byte[] convertedBuffer;
            _resampler.Convert(((ByteArrayReference)pcmFrame.UndecodedRefData).ReferencedArray(), out convertedBuffer);
            var pairs = _samplePairs.ProcessData(convertedBuffer);
            if (pairs == null)
                return null;

            var encoded = new byte[pairs.Length / 4];
            var lowFirst = _bitOrder == GBitOrder.LittleEndian;
            for (var i = 0; i < encoded.Length; i++)
            {
                var first = EncodeSample(BitConverter.ToInt16(pairs, 4 * i));
                var second = EncodeSample(BitConverter.ToInt16(pairs, 4 * i + 2));
                encoded[i] = (byte)(lowFirst ? first | (second << 4) : (first << 4) | second);
            }

            if (_desiredPortionSize == 0)
                return new RawSoundFrame[] { CreateFrame(encoded) };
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
            // Two samples a byte: 80 bytes at 8000 Hz are 20 ms.
            return _desiredPortionSize * 2 * 1000 / SamplesRate;
        }

        public override void Dispose()
        {
        }

        RawSoundFrame CreateFrame(byte[] encoded)
        {
            return new RawIMAFrame(encoded.ToReferencedBytes(), SamplesRate, 4, 1, _bitOrder);
        }

        /// <summary>
        /// The code whose decoding comes nearest the sample; the predictor and step move on as the decoder's do.
        /// </summary>
        int EncodeSample(int sample)
        {
            var step = StepSizes[_stepIndex];
            var difference = sample - _predictor;
            var code = 0;
            if (difference < 0)
            {
                code = 8;
                difference = -difference;
            }
            var decoded = step >> 3;
            if (difference >= step) { code |= 4; difference -= step; decoded += step; }
            if (difference >= step >> 1) { code |= 2; difference -= step >> 1; decoded += step >> 1; }
            if (difference >= step >> 2) { code |= 1; decoded += step >> 2; }
            _predictor = Math.Max(-32768, Math.Min(32767, (code & 8) != 0 ? _predictor - decoded : _predictor + decoded));
            _stepIndex = Math.Min(88, Math.Max(0, _stepIndex + IndexChanges[code & 7]));
            return code;
        }
    }
}
