using System;

namespace Gardalor.Sound
{
    /// <summary>
    /// Converts interleaved PCM (8-bit unsigned or 16-bit signed little-endian samples) from one sample rate, sample
    /// size and channel count to another: channels are averaged down to mono or the first is copied up, the rate is
    /// changed by linear interpolation between neighbouring samples.
    /// </summary>
    public class SoundResampler
    {
        private int _sourceRate;
        private int _sourceBits;
        private int _sourceChannels;

        public int DestSamplesRate { get; private set; }

        public int DestBitsPerSample { get; private set; }

        public int DestChannels { get; private set; }

        public void SetConversion(int sourceRate, int sourceBits, int sourceChannels, int destRate, int destBits, int destChannels)
        {
            CheckFormat(sourceRate, sourceBits, sourceChannels);
            CheckFormat(destRate, destBits, destChannels);
            _sourceRate = sourceRate;
            _sourceBits = sourceBits;
            _sourceChannels = sourceChannels;
            DestSamplesRate = destRate;
            DestBitsPerSample = destBits;
            DestChannels = destChannels;
        }

        public void Convert(byte[] source, out byte[] dest)
        {
            if (_sourceRate == 0)
                throw new InvalidOperationException("SetConversion must come first.");
            var sourceFrames = source.Length / (_sourceBits / 8 * _sourceChannels);
            var destFrames = (int)((long)sourceFrames * DestSamplesRate / _sourceRate);
            dest = new byte[destFrames * (DestBitsPerSample / 8) * DestChannels];
            for (var frame = 0; frame < destFrames; frame++)
            {
                var position = (double)frame * _sourceRate / DestSamplesRate;
                var first = (int)position;
                var next = Math.Min(first + 1, sourceFrames - 1);
                var weight = position - first;
                for (var channel = 0; channel < DestChannels; channel++)
                {
                    var value = Sample(source, first, channel) * (1 - weight) + Sample(source, next, channel) * weight;
                    Write(dest, frame * DestChannels + channel, (int)Math.Round(value));
                }
            }
        }

        /// <summary>
        /// The sample of one destination channel at a source frame, on the 16-bit scale.
        /// </summary>
        private double Sample(byte[] source, int frame, int destChannel)
        {
            if (DestChannels == _sourceChannels)
                return Read(source, frame * _sourceChannels + destChannel);
            if (DestChannels == 1)
            {
                double sum = 0;
                for (var channel = 0; channel < _sourceChannels; channel++)
                    sum += Read(source, frame * _sourceChannels + channel);
                return sum / _sourceChannels;
            }
            return Read(source, frame * _sourceChannels + Math.Min(destChannel, _sourceChannels - 1));
        }

        private int Read(byte[] source, int index)
        {
            if (_sourceBits == 8)
                return (source[index] - 128) << 8;
            return (short)(source[2 * index] | (source[2 * index + 1] << 8));
        }

        private void Write(byte[] dest, int index, int value)
        {
            value = Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
            if (DestBitsPerSample == 8)
            {
                dest[index] = (byte)((value >> 8) + 128);
                return;
            }
            dest[2 * index] = (byte)value;
            dest[2 * index + 1] = (byte)(value >> 8);
        }

        private static void CheckFormat(int rate, int bits, int channels)
        {
            if (rate <= 0 || channels <= 0 || (bits != 8 && bits != 16))
                throw new ArgumentOutOfRangeException(nameof(bits), string.Format("{0} Hz, {1} bits, {2} channels", rate, bits, channels));
        }
    }
}
