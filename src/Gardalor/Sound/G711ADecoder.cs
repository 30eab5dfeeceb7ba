/*
 * Decodes G711A frames through the native speech codec; CodecInit, run from the base Initialize,
 * passes only the codec id, with zeros for the other arguments.
 */
using QuabeTec.PlatformInvoke;

namespace Gardalor.Sound {
    class G711ADecoder : GStandartDecoder {
        public G711ADecoder(GFormat format) : base(format) { }

        protected override void CodecInit() {
            decoderHandle = SpeechCodecNative.DecoderInit(GStandart.G711A, 0, 0, 0);
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G711A;
            }
        }
    }
}
