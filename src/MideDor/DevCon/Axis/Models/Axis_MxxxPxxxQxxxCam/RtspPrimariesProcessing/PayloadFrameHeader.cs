/*
 * Parses a 4-byte chunk header whose length field spans its last two bytes. IsCorrect accepts
 * every header.
 */
using Basic.Parsing.TransportLevel.Custom;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class PayloadFrameHeader : CustomHeaderBase
	{
		public const int HeaderSize = 4;

		public override int MinRecievedBytes
		{
			get
			{
				return HeaderSize;
			}
		}

		public override byte[] Signature
		{
			get
			{
				return new byte[2]
				{
					(byte)0,
					(byte)0x10
				};
			}
		}

		public override bool IsCorrect()
		{
			return true;
		}

		protected override void _Initialize(byte[] buffer, int offset)
		{
			// Length is 13 bits: byte 2 gives the high 8 bits and the top 5 bits of byte 3 the
			// rest. For example, bytes 0x01 and 0x28 give 32 | 5 = 37 payload bytes and a packet
			// length of 41.
			this.PayloadLength = ((int)buffer[offset + 2] << 5 | (int)buffer[offset + 3] >> 3);
			this.PacketLength = HeaderSize + this.PayloadLength;
			this.HeaderLength = HeaderSize;
		}
	}
}
