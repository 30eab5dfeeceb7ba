/*
 * Decodes the first four bytes of an RTP fixed header, starting at offset, into public fields.
 */
using Gardalor.Logging;
using Basic.RealTimeFrameProcessing.Rtp.Core;
using System;
using System.Net.Security;
using System.Net.Sockets;
using MideDor.MimeNo.MeritLilin.Models.DALTENIA.Basic.Helpers;
using StreamHelpers;

namespace CameraStreaming     {
	public abstract class RtpHeader2
	{
		public byte Version;
		public byte Padding;
		public byte CsrcCount;
		public byte PayloadType;
		public int SequenceNumber;

		public RtpHeader2(byte[] buff, int offset, int count)
		{
			// Version is the top two bits of the first byte, Padding is bit 5, and CsrcCount is
			// the low four bits.
			Version = (byte) (buff[offset] >> 6);
			Padding = (byte) ((buff[offset] & 0x20) >> 5);
			CsrcCount = (byte) (buff[offset] & 0x0F);
			PayloadType = buff[offset + 1];
			// The sequence number is big-endian, so the bytes 0x01 0x02 give 258.
			SequenceNumber = (buff[offset + 2] << 8 | buff[offset + 3]);
		}
	}
}
