/*
 * Parses an RTP header from a slice of a byte buffer into read-only fields. The flags and CSRC
 * count come from byte 0, the marker and payload type from byte 1, then a big-endian sequence
 * number, timestamp and SSRC. The constructor does all the work and throws when the slice is too
 * short for the header, CSRC list, extension or padding it declares. The packet keeps the caller's
 * buffer itself, not a copy, so PayloadOffset and PayloadLength index straight into PacketBytes.
 */
namespace CameraStreaming
{
    using System;

    public class RtpPacket
    {
        public readonly bool HasPadding;
        public readonly bool HasExtension;
        public readonly byte CsrcCount;

        #region Fields
        
        public readonly byte Version = 2;
        public bool Marker;
        public readonly ushort SequenceNumber;
        public readonly uint Timestamp;
        public readonly uint Ssrc;
        public readonly byte PaddingLength;
        public readonly byte PayloadType = 96;
        /// <summary>
        /// This is the caller's array, so PayloadOffset is an absolute index into it rather than an
        /// index relative to the slice start.
        /// </summary>
        public readonly byte[] PacketBytes;
        public readonly int PayloadOffset;
        public readonly int PayloadLength;
        public readonly int ExtensionProfile;
        public readonly int ExtensionLength;
        public readonly byte[] ExtensionData;
        public bool IsConsumed;
        /// <summary>
        /// Starts at the fixed 12-byte size, which the first length check relies on; the
        /// constructor then grows it by the CSRC list and any extension.
        /// </summary>
        public readonly int HeaderLength = 12;

        #endregion

        #region Объявление конструктора

        //====================================================
        /// <summary>
        /// Constructor RTP Package
        /// </summary>
        /// <param name="rtpBytes">The bytes of an RTP package.</param>
        /// <param name="offset">Buffer位置</param>
        /// <param name="length">RTP Length</param>
        //====================================================
        public RtpPacket(byte[] rtpBytes, int offset, int length)
        {
            this.PacketBytes = rtpBytes;
            // Rejects a null buffer, a negative offset, a slice shorter than the fixed header, or
            // a slice that runs past the end of the array.
            if (this.PacketBytes == null || length < this.HeaderLength || offset < 0 || length > this.PacketBytes.Length - offset)
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");

            //第0位
            this.Version = (byte)(this.PacketBytes[offset + 0] >> 6);
            if ((this.PacketBytes[offset + 0] & 0x20) == 0x20)
                this.HasPadding = true;
            if (this.HasPadding)
                this.PaddingLength = this.PacketBytes[offset + length - 1];
            if ((this.PacketBytes[offset + 0] & 0x10) == 0x10)
                this.HasExtension = true;
            this.CsrcCount = (byte)(this.PacketBytes[offset + 0] & 0x0F);
            this.HeaderLength = 12 + 4 * this.CsrcCount;
            if (this.HeaderLength > length)
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
            if (this.HasExtension)
            {
                if (this.HeaderLength + 4 > length)
                    throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
                // Example: a first byte of 0x90 gives version 2, no padding, the extension bit set
                // and a CSRC count of 0; with an extension length word of 1, the extension is 4
                // bytes and HeaderLength becomes 12 + 4 + 4 = 20.
                this.ExtensionProfile = this.PacketBytes[offset + this.HeaderLength + 0] << 8 | this.PacketBytes[offset + this.HeaderLength + 1];
                // The length word counts 32-bit words, hence the multiply by 4.
                this.ExtensionLength = 4 * (this.PacketBytes[offset + this.HeaderLength + 2] << 8 | this.PacketBytes[offset + this.HeaderLength + 3]);
                if (this.ExtensionLength > length - this.HeaderLength - 4)
                    throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
                this.ExtensionData = new byte[this.ExtensionLength];
                // The extension data starts after the 4-byte profile and length word, and is
                // copied into its own array, unlike the payload.
                Buffer.BlockCopy(this.PacketBytes, offset + this.HeaderLength + 2 + 2, this.ExtensionData, 0, this.ExtensionLength);
                this.HeaderLength += 4 + this.ExtensionLength;
            }

            //第1位
            if (this.PacketBytes[offset + 1] >> 7 == 1)
                this.Marker = true;
            this.PayloadType = (byte)(this.PacketBytes[offset + 1] & 0x7F);

            //序列号
            this.SequenceNumber = (ushort)(this.PacketBytes[offset + 2] << 8 | this.PacketBytes[offset + 3]);

            //时间戳
            this.Timestamp = ((uint)this.PacketBytes[offset + 4] << 24 | (uint)this.PacketBytes[offset + 5] << 16 | (uint)this.PacketBytes[offset + 6] << 8) | this.PacketBytes[offset + 7];

            //SSRC
            this.Ssrc = ((uint)this.PacketBytes[offset + 8] << 24 | (uint)this.PacketBytes[offset + 9] << 16 | (uint)this.PacketBytes[offset + 10] << 8) | this.PacketBytes[offset + 11];

            if (this.PaddingLength > length - this.HeaderLength)
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");

            this.PayloadOffset = offset + this.HeaderLength;
            // Example: a 100-byte slice with a 20-byte header and 3 padding bytes yields 77
            // payload bytes starting at offset + 20.
            this.PayloadLength = length - this.HeaderLength - this.PaddingLength;
            this.IsConsumed = false;
        }

        #endregion
    }
}
