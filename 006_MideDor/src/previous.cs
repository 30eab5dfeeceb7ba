/*
 * Reads a fixed 70-byte frame header from a buffer at a given offset into read-only fields, and
 * holds per-stream settings for stream type, audio codec and H.264 parameter sets.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.GarvoLix.Video;

#region FrameHeader class

public class FrameHeader
{
	public readonly int LeadingWord;
	public readonly int SecondWord;
	public readonly int ExtendedSize;
	public readonly byte Flags;
	public readonly int PayloadSize;
	public readonly byte Kind;

	public FrameHeader(byte[] hdr, int ofs, int ml)
	{
		// Both leading words are read little-endian, lowest byte first.
		this.LeadingWord = hdr[ofs + 0] | ((int)hdr[ofs + 1] << 8) | ((int)hdr[ofs + 2] << 16) | ((int)hdr[ofs + 3] << 24);
		this.SecondWord = hdr[ofs + 4] | ((int)hdr[ofs + 5] << 8) | ((int)hdr[ofs + 6] << 16) | ((int)hdr[ofs + 7] << 24);
		// The payload length is a 24-bit big-endian value, so bytes 00 01 02 give 258.
		this.PayloadSize = (hdr[ofs + 48] << 16) | (hdr[ofs + 49] << 8) | (hdr[ofs + 50]);
		this.Flags = hdr[ofs + 44];
		// This is the whole frame length, so a payload of 258 gives 328.
		this.ExtendedSize = PayloadSize + HeaderSize;
		this.Kind = hdr[ofs + 40];
	}

	public static readonly int HeaderSize = 70;
	public static readonly int ValueLimit = 511;
	public static readonly byte[] VALID_MAGIC = new byte[] { 0xff, 0x01, 0x00, 0x00 };
}

#endregion

#region StreamConfig class

public class StreamConfig
{

	public GarvoLixStreamType StreamType;
	public AudioCodecType AudioCodec;

	public byte[] H264SPS = new byte[] { 0x01, 0x02 };
	public byte[] H264PPS = new byte[1];

	public StreamConfig()
	{ }
}

#endregion
