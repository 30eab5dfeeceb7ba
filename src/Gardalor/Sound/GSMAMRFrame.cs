/*
 * GSMAMR frame decoded by the shared GStandartFrame routine.
 */
using QuabeTec;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound {
    class GSMAMRFrame : GStandartFrame {
        public GSMAMRFrame(IReferencedBytes undecodedData) : base(undecodedData) { }

        /// <summary>
        /// Rate, bits and channels are fixed at 8000, 16 and 1; only the bitrate comes from the
        /// caller.
        /// </summary>
        public GSMAMRFrame(IReferencedBytes undecodedData, int bitrate) : base(undecodedData, 8000, 16, 1, bitrate) { }

        public override FrameEncodingFormats EncodingFormat
        {
            get
            {
                return FrameEncodingFormats.GSMAMR;
            }
        }
    }
}
