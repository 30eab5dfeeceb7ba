using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using Basic.Utils;
using Basic.Zip;
using MacroscopSDK;
using Basic.IO;

public class H264FrameParser : ProcessRawH264StreamBase
{
	/// <summary>
	/// Collects one frame: its parameter-set block, its payload segments in arrival order, and the
	/// slice type taken from the first slice header.
	/// </summary>
	public class FrameBuffer
	{
		public byte[] SpecInitData;

		public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

		public int NalSliceType = -1;

		public FrameBuffer()
		{
		}

		public FrameBuffer(byte[] b)
		{
			SpecInitData = b;
		}
	}

	protected IBytesMemoryManager MemoryManager2;

	public FrameReadyHandler FrameReceived;

	protected byte[] SpecInitData2;

	protected RawFrame[] PendingFrames;

	protected long LastTimestamp2;

	protected long Timestamp1;

	protected long Timestamp2;

	protected long GopCounter;

	private int previousSliceInfo;

	private int nalSliceType;

	private byte[] sps;

	private byte[] pps;

	private int payloadOffset;

	private bool prependStartCode;

	private int sliceInfo;

	/// <summary>
	/// Splits a buffer on 00 00 01 start codes and returns each unit with one extra leading zero,
	/// so every unit begins 00 00 00 01. For example, 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00
	/// 01 67 AA and 00 00 00 01 68 BB.
	/// </summary>
	public static List<byte[]> SplitNalUnits(byte[] b)
	{
		byte[] c = new byte[3]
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
		int f = ByteSearch.IndexOf2(b, c, 0, b.Length);
		while (f >= 0)
		{
			if (f + c.Length > b.Length)
			{
				break;
			}
			int m = ByteSearch.IndexOf2(b, c, f + c.Length, b.Length - f - c.Length);
			if (m > 0)
			{
				byte[] p = new byte[m - f + 1];
				p[0] = 0;
				Buffer.BlockCopy(b, f, p, 1, p.Length - 1);
				e.Add(p);
			}
			else
			{
				// When no later start code is found, the last unit runs to the end of the buffer.
				byte[] s = new byte[b.Length - f + 1];
				s[0] = 0;
				Buffer.BlockCopy(b, f, s, 1, s.Length - 1);
				e.Add(s);
			}
			f = m;
		}
		return e;
	}

	protected bool awaitingIFrame = true;

	protected SliceHeaderParser ParameterSets = new SliceHeaderParser();

	protected SliceHeaderParser SliceTracker = new SliceHeaderParser();

	private FrameBuffer currentFrame = new FrameBuffer();

	public H264FrameParser()
	{
		MemoryManager2 = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
		PendingFrames = new RawFrame[512];
	}

	/// <summary>
	/// Forces a wait for a new SPS, PPS and I-frame. Until then P-frames are dropped.
	/// </summary>
	public void ResetState()
	{
		awaitingIFrame = true;
		sps = null;
		pps = null;
		SpecInitData2 = null;
		ParameterSets = new SliceHeaderParser();
	}

	/// <summary>
	/// The low five bits of the NAL header hold the unit type; for example, 0x65 &amp; 0x1F = 5, an
	/// IDR slice.
	/// </summary>
	protected int GetNalType(byte[] b, int c)
	{
		return b[c] & 0x1F;
	}

	/// <summary>
	/// Joins SPS then PPS and first tests the result on a fresh SliceTracker. The block is
	/// published only if that parse returns 0, so a bad pair leaves the earlier parameter sets in
	/// use.
	/// </summary>
	private void UpdateSpecInitData()
	{
		byte[] array = new byte[sps.Length + pps.Length];
		Buffer.BlockCopy(sps, 0, array, 0, sps.Length);
		Buffer.BlockCopy(pps, 0, array, sps.Length, pps.Length);
		SliceTracker = new SliceHeaderParser();
		if (SliceTracker.ParseParameterSets(array) == 0)
		{
			SpecInitData2 = array;
			currentFrame.SpecInitData = SpecInitData2;
			ParameterSets = new SliceHeaderParser();
			ParameterSets.ParseParameterSets(SpecInitData2);
		}
	}

	/// <summary>
	/// Builds the output bytes. For example, an I-frame with a 30-byte parameter block and segments
	/// of 4 and 1000 bytes gives 1034 bytes. Returns without output if the slice type or parameter
	/// block is missing.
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
		H264_FrameTypes f = SliceHeaderParser.ToFrameType(b.NalSliceType);
		int num = 0;
		if (f == H264_FrameTypes.IFrame)
		{
			num += b.SpecInitData.Length;
		}
		foreach (ByteSearch.ByteSegment item in b.Segments)
		{
			num += item.Length;
		}
		byte[] array = null;
		array = new byte[num];
		int num2 = 0;
		if (f == H264_FrameTypes.IFrame)
		{
			Buffer.BlockCopy(b.SpecInitData, 0, array, num2, b.SpecInitData.Length);
			num2 += b.SpecInitData.Length;
		}
		foreach (ByteSearch.ByteSegment item2 in b.Segments)
		{
			Buffer.BlockCopy(item2.Data, item2.Offset, array, num2, item2.Length);
			num2 += item2.Length;
		}
		RawH264Frame rawH264Frame = null;
		switch (f)
		{
		case H264_FrameTypes.PFrame:
			// P-frames that come before any I-frame cannot be decoded, so they are dropped.
			if (!awaitingIFrame)
			{
				RawH264PFrame raw = new RawH264PFrame(MemoryManager2.CreateReferencedBytesFrom(array));
				rawH264Frame = PreparePFrame(raw);
			}
			break;
		case H264_FrameTypes.IFrame:
			{
				RawH264IFrame raw2 = new RawH264IFrame(MemoryManager2.CreateReferencedBytesFrom(array));
				rawH264Frame = PrepareIFrame(raw2);
				awaitingIFrame = false;
				break;
			}
		case H264_FrameTypes.BFrame:
			throw new Exception("Неверный тип КАДРА : тип кадра = B");
		default:
			throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}
		if (rawH264Frame != null)
		{
			FrameReceived(rawH264Frame);
		}
	}

	/// <summary>
	/// b holds one unit at offset c with length e, start code included, so the NAL header is at
	/// c+4. f marks the last unit of a frame. payloadOffset counts from c.
	/// </summary>
	public void ProcessNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
	{
		if (b == null || e < 5 || b.Length - c < e)
		{
			return;
		}
		payloadOffset = 0;
		prependStartCode = false;
		int num = GetNalType(b, c + 4);
		if ((num == 7 || num == 8) ? true : false)
		{
			bool flag = false;
			if (num == 7)
			{
				if (!ByteSearch.RangeEquals(sps, 0, sps == null ? 0 : sps.Length, b, c, e))
				{
					sps = new byte[e];
					Array.Copy(b, c, sps, 0, e);
					flag = true;
				}
			}
			else if (num == 8 && !ByteSearch.RangeEquals(pps, 0, pps == null ? 0 : pps.Length, b, c, e))
			{
				pps = new byte[e];
				Array.Copy(b, c, pps, 0, e);
				flag = true;
			}
			// Parameter sets are rebuilt only when one of them has changed and both are present
			// and non-empty.
			if (flag && sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
			{
				if (SpecInitData2 == null)
				{
					UpdateSpecInitData();
					return;
				}
				UpdateSpecInitData();
			}
			return;
		}
		// Slice data that arrives before any parameter sets have been parsed is dropped.
		if (!ParameterSets.IsInitialized())
		{
			return;
		}
		int num2 = 1;
		if (num == 5 || num == 1)
		{
			num2 = ParameterSets.ParseSliceHeader(b, c + 4, ref currentFrame.NalSliceType, ref sliceInfo);
			payloadOffset = 0;
		}
		else
		{
			if (num == 6)
			{
				return;
			}
			if (num == 0 || num == 2 || num == 3 || num == 4 || (num >= 9 && num <= 23))
			{
				Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + num);
				return;
			}
			// Fragmentation unit with the FU indicator at c+4 and the FU header at c+5.
			if (num == 28)
			{
				if (e < 6)
				{
					return;
				}
				// On the start fragment, the NAL header is rebuilt at c+5 from the indicator's F
				// and NRI bits and the FU header's type. A start code is then added in front of
				// it.
				if ((b[c + 5] & 0x80) == 128)
				{
					num2 = ParameterSets.ParseSliceHeader(b, c + 5, ref currentFrame.NalSliceType, ref sliceInfo);
					payloadOffset = 5;
					b[c + 5] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
					prependStartCode = true;
				}
				else if ((b[c + 5] & 0x40) == 64)
				{
					// Continuation and end fragments skip the start code, indicator and FU header,
					// so only raw payload is appended.
					payloadOffset = 6;
				}
				else
				{
					payloadOffset = 6;
				}
			}
			else
			{
				// Aggregation unit: 16-bit big-endian sizes, each followed by a NAL unit. Bytes 00
				// 05 give a 5-byte unit. Each unit is wrapped with 00 00 00 01 and fed back into
				// this method. The loop stops when a size would run past the packet.
				if (num == 24)
				{
					int i = c + 5;
					while (i + 1 < c + e)
					{
						ushort num3 = (ushort)((b[i + 1]) | (b[i] << 8));
						i += 2;
						if (i + num3 > c + e)
						{
							break;
						}
						byte[] array = new byte[num3 + 4];
						array[3] = 1;
						Buffer.BlockCopy(b, i, array, 4, num3);
						ProcessNalUnit(array, 0, array.Length, f, m, ref p);
						i += num3;
					}
					return;
				}
				if (num == 29)
				{
					if (e < 8)
					{
						return;
					}
					if ((b[c + 5] & 0x80) == 128)
					{
						// FU-B carries a two-byte DON after the FU header, so the rebuilt header
						// is written at c+7 and the payload is taken from there.
						b[c + 7] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
						num2 = ParameterSets.ParseSliceHeader(b, c + 7, ref currentFrame.NalSliceType, ref sliceInfo);
						prependStartCode = true;
						payloadOffset = 7;
					}
					else if ((b[c + 5] & 0x40) == 64)
					{
						payloadOffset = 8;
					}
					else
					{
						payloadOffset = 8;
					}
				}
				else if (num == 25)
				{
					// Same as type 24, but the sizes start after a two-byte field at c+5.
					int j = c + 7;
					while (j + 1 < c + e)
					{
						ushort num4 = (ushort)((b[j + 1]) | (b[j] << 8));
						j += 2;
						if (j + num4 > c + e)
						{
							break;
						}
						byte[] array2 = new byte[num4 + 4];
						array2[3] = 1;
						Buffer.BlockCopy(b, j, array2, 4, num4);
						ProcessNalUnit(array2, 0, array2.Length, f, m, ref p);
						j += num4;
					}
					return;
				}
			}
		}
		if (prependStartCode)
		{
			currentFrame.Segments.Add(new ByteSearch.ByteSegment(new byte[4]
			{
				0,
				0,
				0,
				1
			}, 0, 4));
		}
		// Any type not handled above, such as 26 or 27, reaches this point with offset 0 and is
		// appended as it is.
		currentFrame.Segments.Add(new ByteSearch.ByteSegment(b, c + payloadOffset, e - payloadOffset));
		previousSliceInfo = sliceInfo;
		if (f)
		{
			EmitFrame(currentFrame, m, ref p);
			currentFrame.Segments.Clear();
		}
	}

	/// <summary>
	/// Emits the partly collected frame, if any, once parameter sets are known.
	/// </summary>
	public void Flush(Guid b, ref long c)
	{
		if (currentFrame.Segments.Count >= 1 && currentFrame.SpecInitData != null)
		{
			EmitFrame(currentFrame, b, ref c);
			currentFrame.Segments.Clear();
		}
	}

	/// <summary>
	/// Each I-frame starts a new GOP count and carries the current parameter sets.
	/// </summary>
	protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
	{
		GopCounter = 0L;
		b.SpecInitData = SpecInitData2;
		return b;
	}

	protected RawH264PFrame PreparePFrame(RawH264PFrame b)
	{
		GopCounter++;
		// For example, with a limit of 50, the 50th P-frame after an I-frame passes and the 51st
		// throws.
		if (GopCounter > CameraSettings.MaxGovSize)
		{
			throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		}
		return b;
	}

	public delegate void FrameReadyHandler(RawH264Frame _frame);
}
