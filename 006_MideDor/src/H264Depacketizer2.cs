/*
 * Rebuilds whole H.264 frames from NAL units that arrive one at a time, including the RTP
 * aggregation and fragmentation forms of RFC 6184 (types 24, 25, 28, 29). ParseNalUnit expects
 * every unit to begin with a four-byte start code, so the header byte is read at offset c+4. SPS
 * and PPS units are cached and joined into init data. Slices and fragments are collected as
 * segments in CurrentBuffer. When the caller marks a unit as last, or calls Flush, EmitFrame joins
 * the segments, puts init data in front of key frames, and raises FrameReceived. P frames are
 * dropped until the first key frame after construction or ResetState.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264Depacketizer2
{
	protected IBytesMemoryManager MemoryManager;

	/// <summary>
	/// Splits b at each 00 00 01 start code and widens each start code to four bytes with a leading
	/// zero; bytes before the first start code are dropped. Example: 00 00 01 65 AA 00 00 01 41
	/// gives 00 00 00 01 65 AA and 00 00 00 01 41. Null or empty input gives an empty list.
	/// </summary>
	public static List<byte[]> SplitNalUnits(byte[] b)
	{
		byte[] c = new byte[]
		{
			0,
			0,
			1
		};
		List<byte[]> e = new List<byte[]>(4);
		if (b == null || c == null || b.Length < 1 || c.Length < 1)
		{
			return e;
		}
		{
			int f = ByteSearch.IndexOf2(b, c, 0, b.Length);
			while (f >= 0)
			{
				if (f + c.Length > b.Length)
				{
					break;
				}
				// The search starts just past the current start code, so the same match is never
				// found again.
				int m = ByteSearch.IndexOf2(b, c, f + c.Length, b.Length - f - c.Length);
				if (m > 0)
				{
					byte[] p = new byte[m - f + 1];
					p[0] = 0;
					System.Buffer.BlockCopy(b, f, p, 1, p.Length - 1);
					e.Add(p);
				}
				else
				{
					byte[] s = new byte[b.Length - f + 1];
					s[0] = 0;
					System.Buffer.BlockCopy(b, f, s, 1, s.Length - 1);
					e.Add(s);
				}
				// A negative m, meaning no further start code, ends the loop after the last unit
				// is added.
				f = m;
			}
		}
		return e;
	}

	protected byte[] SpecInitData;

	protected RawFrame[] RecentFrames;

	protected long ReservedLongA;

	public FrameReceivedHandler FrameReceived;

	protected long ReservedLongB;

	protected long ReservedLongC;

	protected long GovFrameCount;

	/// <summary>
	/// Stays true until a key frame is emitted, so P frames without a reference are discarded.
	/// </summary>
	protected bool WaitingForIFrame = true;

	private int LastSliceParam;

	private int NalSliceType;

	private byte[] Sps;

	private byte[] Pps;

	private int PayloadOffset;

	private bool PrependStartCode;

	private int SliceParam;

	protected SliceHeaderParser SliceParser;

	protected SliceHeaderParser InitDataParser;

	private FrameBuffer CurrentBuffer;

	public H264Depacketizer2()
	{
		this.MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
		this.RecentFrames = new RawFrame[512];
		this.SliceParser = new SliceHeaderParser();
		this.InitDataParser = new SliceHeaderParser();
		this.CurrentBuffer = new FrameBuffer();
	}

	/// <summary>
	/// Drops the cached parameter sets and replaces the slice parser, so slices wait for fresh SPS
	/// and PPS before they are parsed again.
	/// </summary>
	public void ResetState()
	{
		this.WaitingForIFrame = true;
		this.Sps = null;
		this.Pps = null;
		this.SpecInitData = null;
		this.SliceParser = new SliceHeaderParser();
		this.CurrentBuffer.NalUnits.Clear();
		this.CurrentBuffer.NalSliceType = -1;
	}

	/// <summary>
	/// The low five bits of the NAL header byte are nal_unit_type.
	/// </summary>
	protected int GetNalUnitType(byte[] b, int c)
	{
		return (int)(b[c] & 31);
	}

	/// <summary>
	/// Joins SPS then PPS, each still with its start code. The result is adopted and given to the
	/// slice parser only when the init parser returns 0; otherwise the previous init data stays in
	/// force.
	/// </summary>
	private void BuildSpecInitData()
	{
		byte[] array = new byte[this.Sps.Length + this.Pps.Length];
		Buffer.BlockCopy(this.Sps, 0, array, 0, this.Sps.Length);
		Buffer.BlockCopy(this.Pps, 0, array, this.Sps.Length, this.Pps.Length);
		if (this.InitDataParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(array) == 0)
		{
			this.SpecInitData = array;
			this.CurrentBuffer.SpecInitData = this.SpecInitData;
			this.SliceParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(this.SpecInitData);
		}
	}

	/// <summary>
	/// Sizes the output in one pass and copies in a second. Example: a key frame with 30 bytes of
	/// init data and segments of 4 and 1200 bytes gives a 1234-byte frame. B frames and unknown
	/// types throw.
	/// </summary>
	protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
	{
		if (b.NalSliceType == -1)
		{
			Logger.Log("frameBuffer.NALsliceType == -1");
			return;
		}
		if (b.SpecInitData == null)
		{
			Logger.Log("frameBuffer.SpecInitData == null");
			return;
		}
		H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(b.NalSliceType);
		int num = 0;
		if (frameType == H264_FrameTypes.KeyFrame)
		{
			num += b.SpecInitData.Length;
		}
		foreach (ByteSearch.ByteSegment current in b.NalUnits)
		{
			num += current._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
		}
		byte[] array = null;
		array = new byte[num];
		int num2 = 0;
		if (frameType == H264_FrameTypes.KeyFrame)
		{
			Buffer.BlockCopy(b.SpecInitData, 0, array, num2, b.SpecInitData.Length);
			num2 += b.SpecInitData.Length;
		}
		foreach (ByteSearch.ByteSegment current2 in b.NalUnits)
		{
			Buffer.BlockCopy(current2._YZUBn4S0DM4OZ6wkyQml7DAkbDd, current2._e4cH66Dq9j5XKIJ3eUu5vDotU5g, array, num2, current2._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
			num2 += current2._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
		}
		RawH264Frame rawFrame = null;
		switch (frameType)
		{
		case H264_FrameTypes.PPredictedFrame:
			if (!this.WaitingForIFrame)
			{
				RawH264PFrame rawData = new RawH264PFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
				rawFrame = this.TrackGovFrame(rawData);
			}
			break;
		case H264_FrameTypes.KeyFrame:
		{
			RawH264IFrame rawData2 = new RawH264IFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
			rawFrame = this.PrepareKeyFrame(rawData2);
			this.WaitingForIFrame = false;
			break;
		}
		case H264_FrameTypes.BPredictedFrame:
			throw new Exception("Неверный тип КАДРА : тип кадра = B");
		default:
			throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}
		if (rawFrame != null)
		{
			this.FrameReceived(rawFrame);
		}
	}

	/// <summary>
	/// b holds a unit at offset c with length e, counting its start code; f marks the last unit of
	/// a frame. At least five bytes are needed so the header byte exists.
	/// </summary>
	public void ParseNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
	{
		if (b == null || e < 5 || b.Length - c < e)
		{
			return;
		}
		this.PayloadOffset = 0;
		this.PrependStartCode = false;
		int num = this.GetNalUnitType(b, c + 4);
		// The stored SPS or PPS is copied with its start code, and init data is rebuilt only when
		// its bytes have changed.
		if (num == 7 || num == 8)
		{
			bool flag = false;
			if (num == 7)
			{
				if (!ByteSearch.RangeEquals(this.Sps, 0, (this.Sps == null) ? 0 : this.Sps.Length, b, c, e))
				{
					this.Sps = new byte[e];
					Array.Copy(b, c, this.Sps, 0, e);
					flag = true;
				}
			}
			else if (!ByteSearch.RangeEquals(this.Pps, 0, (this.Pps == null) ? 0 : this.Pps.Length, b, c, e))
			{
				this.Pps = new byte[e];
				Array.Copy(b, c, this.Pps, 0, e);
				flag = true;
			}
			if (flag && this.Sps != null && this.Pps != null && this.Sps.Length != 0 && this.Pps.Length != 0)
			{
				if (this.SpecInitData == null)
				{
					this.BuildSpecInitData();
				}
				else
				{
					this.BuildSpecInitData();
				}
			}
			return;
		}
		// Until the slice parser reports it is ready, only aggregation packets get through, since
		// they may carry SPS and PPS.
		if (!this.SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP() && num != 24 && num != 25)
		{
			return;
		}
		if (num == 5 || num == 1)
		{
			// Single IDR (5) or non-IDR (1) slices have their slice header parsed to set the
			// frame's slice type.
			this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 4, ref this.CurrentBuffer.NalSliceType, ref this.SliceParam);
			this.PayloadOffset = 0;
		}
		else
		{
			if (num == 6)
			{
				return;
			}
			if (num == 0 || num == 2 || num == 3 || num == 4 || (num >= 9 && num <= 23))
			{
				Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + num.ToString());
				return;
			}
			// FU-A: byte c+5 is the FU header. A start fragment (0x80) has a NAL header rebuilt in
			// place from the indicator's F/NRI bits and the FU type bits. Example: indicator 0x7C
			// and header 0x85 give 0x60 + 0x05 = 0x65. Other fragments skip both bytes.
			if (num == 28)
			{
				if (b.Length - c < 6)
				{
					return;
				}
				if ((b[c + 5] & 128) == 128)
				{
					this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 5, ref this.CurrentBuffer.NalSliceType, ref this.SliceParam);
					this.PayloadOffset = 5;
					b[c + 5] = (byte)((int)(b[c + 4] & 224) + (b[c + 5] & 31));
					this.PrependStartCode = true;
				}
				else if ((b[c + 5] & 64) == 64)
				{
					this.PayloadOffset = 6;
				}
				else
				{
					this.PayloadOffset = 6;
				}
			}
			else if (num == 24)
			{
				// STAP-A entries are a 16-bit big-endian size followed by the unit. Each is copied
				// behind 00 00 00 01 and parsed again with the same f. Example: a size of 00 0A
				// makes a 14-byte array. An entry larger than the bytes left stops the loop.
				int num2 = c + 5;
				while (num2 + 1 < c + e)
				{
					ushort num3 = (ushort)((int)b[num2 + 1] | (int)b[num2] << 8);
					num2 += 2;
					if ((int)num3 > c + e - num2)
					{
						break;
					}
					byte[] array = new byte[(int)(num3 + 4)];
					array[3] = 1;
					Buffer.BlockCopy(b, num2, array, 4, (int)num3);
					this.ParseNalUnit(array, 0, array.Length, f, m, ref p);
					num2 += (int)num3;
				}
				return;
			}
			else if (num == 29)
			{
				if (b.Length - c < 8)
				{
					return;
				}
				if ((b[c + 5] & 128) == 128)
				{
					this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 7, ref this.CurrentBuffer.NalSliceType, ref this.SliceParam);
					b[c + 7] = (byte)((int)(b[c + 4] & 224) + (b[c + 5] & 31));
					this.PrependStartCode = true;
					this.PayloadOffset = 7;
				}
				else if ((b[c + 5] & 64) == 64)
				{
					this.PayloadOffset = 8;
				}
				else
				{
					this.PayloadOffset = 8;
				}
			}
			else if (num == 25)
			{
				// STAP-B has a 16-bit decoding order number after its header, so entries begin at
				// c+7.
				int num2 = c + 7;
				while (num2 + 1 < c + e)
				{
					ushort num4 = (ushort)((int)b[num2 + 1] | (int)b[num2] << 8);
					num2 += 2;
					if ((int)num4 > c + e - num2)
					{
						break;
					}
					byte[] array2 = new byte[(int)(num4 + 4)];
					array2[3] = 1;
					Buffer.BlockCopy(b, num2, array2, 4, (int)num4);
					this.ParseNalUnit(array2, 0, array2.Length, f, m, ref p);
					num2 += (int)num4;
				}
				return;
			}
		}
		// A start fragment's segment begins at the rebuilt header, so it needs its own start code
		// in front of it.
		if (this.PrependStartCode)
		{
			this.CurrentBuffer.NalUnits.Add(new ByteSearch.ByteSegment(new byte[]
			{
				0,
				0,
				0,
				1
			}, 0, 4));
		}
		this.CurrentBuffer.NalUnits.Add(new ByteSearch.ByteSegment(b, c + this.PayloadOffset, e - this.PayloadOffset));
		this.LastSliceParam = this.SliceParam;
		// The slice type is left in the buffer after a frame is emitted; only the segments are
		// cleared.
		if (f)
		{
			this.EmitFrame(this.CurrentBuffer, m, ref p);
			this.CurrentBuffer.NalUnits.Clear();
		}
	}

	/// <summary>
	/// Emits whatever units are collected, but only once init data exists.
	/// </summary>
	public void Flush(Guid b, ref long c)
	{
		if (this.CurrentBuffer.NalUnits.Count < 1 || this.CurrentBuffer.SpecInitData == null)
		{
			return;
		}
		this.EmitFrame(this.CurrentBuffer, b, ref c);
		this.CurrentBuffer.NalUnits.Clear();
	}

	/// <summary>
	/// A key frame restarts the count of P frames.
	/// </summary>
	protected RawH264IFrame PrepareKeyFrame(RawH264IFrame b)
	{
		this.GovFrameCount = 0L;
		b.SpecInitData = this.SpecInitData;
		return b;
	}

	/// <summary>
	/// Counts P frames since the last key frame and throws once the count passes
	/// CameraSettings.MaxGovSize.
	/// </summary>
	protected RawH264PFrame TrackGovFrame(RawH264PFrame b)
	{
		long num = this.GovFrameCount + 1L;
		this.GovFrameCount = num;
		if (num > CameraSettings.MaxGovSize)
		{
			throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize.ToString() + "), уменьшите размер GOV в настройке камеры.");
		}
		return b;
	}

	public delegate void FrameReceivedHandler(RawH264Frame _frame);

	/// <summary>
	/// Holds one frame's segments, its slice type (-1 until a slice header is parsed) and the init
	/// data to put in front of it.
	/// </summary>
	public class FrameBuffer
	{
		public byte[] SpecInitData;

		public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();

		public int NalSliceType = -1;

		public FrameBuffer()
		{
		}

		public FrameBuffer(byte[] b)
		{
			this.SpecInitData = b;
		}
	}
}
