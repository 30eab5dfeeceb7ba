using System;
using System.Runtime.InteropServices;

namespace Gardalor.Sound
{
    /// <summary>
    /// Decoder of a camera's MPEG audio (layer I, II or III) through the native MP3 codec: each frame is decoded to
    /// interleaved 16-bit PCM, and the frame itself tells its sample rate and channels. The codec is opened by
    /// Initialize and closed by ReleaseDecoder.
    /// </summary>
    public class MPEGAudioDecoder : SoundDecoder
    {
        private readonly object _sync = new object();
        private IntPtr _decoderHandle = IntPtr.Zero;

        ~MPEGAudioDecoder()
        {
            ReleaseDecoder();
        }

        public override FrameEncodingFormats EncodingFormat
        {
            get { return FrameEncodingFormats.MpegAudio; }
        }

        /// <summary>
        /// Calling it again closes the codec opened before.
        /// </summary>
        public override void Initialize()
        {
            lock (_sync)
            {
                if (_decoderHandle != IntPtr.Zero)
                    Mp3DecoderNative.DecoderFinalize(_decoderHandle);
                _decoderHandle = Mp3DecoderNative.DecoderInit();
            }
        }

        /// <summary>
        /// False when the codec is not open or refuses the frame; output is then null.
        /// </summary>
        public bool Decode(IReferencedBytes input, out object output, out int samplesRate, out int bitsPerSample, out int channels)
        {
            output = null;
            samplesRate = 0;
            bitsPerSample = 16;
            channels = 0;
            lock (_sync)
            {
                if (_decoderHandle == IntPtr.Zero || input.Length == 0)
                    return false;
                var pinned = GCHandle.Alloc(input.Buffer, GCHandleType.Pinned);
                try
                {
                    IntPtr result;
                    int size, bitrate;
                    if (Mp3DecoderNative.DecoderGetFrame(_decoderHandle, pinned.AddrOfPinnedObject() + input.Offset, input.Length,
                            out result, out size, out samplesRate, out channels, out bitrate) != 0)
                        return false;
                    var pcm = new byte[size];
                    Marshal.Copy(result, pcm, 0, size);
                    output = pcm;
                    return true;
                }
                finally
                {
                    pinned.Free();
                }
            }
        }

        public override void ReleaseDecoder()
        {
            lock (_sync)
            {
                if (_decoderHandle != IntPtr.Zero)
                {
                    Mp3DecoderNative.DecoderFinalize(_decoderHandle);
                    _decoderHandle = IntPtr.Zero;
                }
            }
        }
    }
}
