/*
 * G7221 frame decoded by the shared GStandartFrame routine.
 */
using QuabeTec;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound {
    class G7221Frame : GStandartFrame {
        /// <summary>
        /// Passes no format values, so rate and bitrate are whatever the single-argument base
        /// constructor sets.
        /// </summary>
        public G7221Frame(IReferencedBytes undecodedData) : base(undecodedData) { }

        /// <summary>
        /// Bits per sample and channels are fixed at 16 and 1; only rate and bitrate vary.
        /// </summary>
        public G7221Frame(IReferencedBytes undecodedData, int samplesrate, int bitrate) : base(undecodedData, samplesrate, 16, 1, bitrate) { }


        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G7221;
            }
        }
    }
}
