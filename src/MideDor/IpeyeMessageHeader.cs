/*
 * Frames device messages for the stream parser. Each message starts with an eight-byte header: a
 * four-byte signature, then a four-byte payload length. _Initialize derives the full packet length
 * from that header.
 */
using Basic.Parsing.TransportLevel.Custom;

namespace MideDor
{
    public class IpeyeMessageHeader : CustomHeaderBase
    {
        #region Fields

        /// <summary>
        /// 4 signature bytes plus 4 length bytes.
        /// </summary>
        public const int HeaderSize = 8;
        public static readonly byte[] SignatureBytes = new byte[] { 0x58, 0x91, 0x58, 0x51 };

        readonly PayloadLengthReader lengthReader = new PayloadLengthReader();

        #endregion Fields

        public override int MinRecievedBytes
        {
            get { return HeaderSize; }
        }

        public override byte[] Signature
        {
            get { return SignatureBytes; }
        }

        /// <summary>
        /// Accepts every header, so framing rests on the signature and the length alone.
        /// </summary>
        public override bool IsCorrect()
        {
            return true;
        }

        protected override void _Initialize(byte[] buffer, int offset)
        {
            HeaderLength = HeaderSize;

            HeaderId = new byte[SignatureBytes.Length];
            System.Buffer.BlockCopy(buffer, offset, HeaderId, 0, HeaderId.Length);

            // The length sits right after the signature. A 100-byte payload gives a PacketLength
            // of 108.
            PayloadLength = ((BigEndianReader)lengthReader).ReadLength(buffer, offset + SignatureBytes.Length);
            PacketLength = PayloadLength + HeaderLength;
        }
    }
}
