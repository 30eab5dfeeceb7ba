/*
 * Decodes G729A frames; CodecInit passes format's sample rate and bitrate to the native decoder
 * with zero for the last argument, and runs from the base Initialize under its lock.
 */
using QuabeTec.PlatformInvoke;

namespace Gardalor.Sound {
    class G729ADecoder : GStandartDecoder {
        public G729ADecoder(GFormat format) : base(format) { }


        protected override void CodecInit() {
            decoderHandle = SpeechCodecNative.DecoderInit(GStandart.G729A, format.samplerate, format.bitrate, 0);
        }

        public override FrameEncodingFormats EncodingFormat
        {
            get
            {
                return FrameEncodingFormats.G729A;
            }
        }
    }
}
