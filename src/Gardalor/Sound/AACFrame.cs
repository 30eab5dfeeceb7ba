/*
 * Wraps one undecoded AAC sound frame and registers a single decoding rule whose routine hands the
 * frame's source bytes to an AACDecoder and stores the decoded result in acquiredItem.
 */
using Gardalor.Frames.Sound;
using QuabeTec;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;

namespace Gardalor.Sound
{
    class AACFrame : SoundFrame {
        /// <summary>
        /// Built once in the static constructor and shared by every AACFrame; both instance
        /// constructors register it with FullDecodeRoutine.
        /// </summary>
        static FrameDecodingRule fullDecDef;
        AACProfile _profile;
        public const int AdditionalDataElementsCount = 5;

        static AACFrame() {
            fullDecDef = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, new FrameDecodings[0],
                new FrameDecodings[0]);
        }

        /// <summary>
        /// Leaves _profile at its default value; only the longer constructor sets it.
        /// </summary>
        public AACFrame(IReferencedBytes undecodedData) : base(undecodedData) {
            RegisterDecoding(fullDecDef, FullDecodeRoutine);
        }

        public AACFrame(IReferencedBytes undecodedData, AACProfile profile, int samplesrate, int bitspersample, int channels, int bitrate) : base(undecodedData, samplesrate, bitspersample, channels, bitrate) {
            _profile = profile;
            RegisterDecoding(fullDecDef, FullDecodeRoutine);
        }

        public AACProfile Profile {
            get {
                return _profile;
            }
        }

        private DecodeStatus FullDecodeRoutine(DecoderBase decoder)
        {
            // The cast throws InvalidCastException if the decoding system passes any decoder other
            // than an AACDecoder; a false Decode result maps to Fail.
            var audioDecoder = (AACDecoder)decoder;

            if (!audioDecoder.Decode(SourceBytes, out acquiredItem))
            {
                return DecodeStatus.Fail;
            }

            return DecodeStatus.Success;
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.AAC;
            }
        }
    }
}
