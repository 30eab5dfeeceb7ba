/*
 * Decodes GSMAMR frames; CodecInit, called from the base Initialize, opens the native decoder with
 * format's sample rate and bitrate and zero for the last argument.
 */
using QuabeTec.PlatformInvoke;

namespace Gardalor.Sound {
    class GSMAMRDecoder : GStandartDecoder {
        public GSMAMRDecoder(GFormat format) : base(format) { }

        protected override void CodecInit() {
            decoderHandle = SpeechCodecNative.DecoderInit(GStandart.GSMAMR, format.samplerate, format.bitrate, 0);
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.GSMAMR;
            }
        }
    }
}
