/*
 * Assembles MPEG-4 Part 2 elementary-stream units, each starting with a start code, into I- and
 * P-frames. Sequence, visual object and video object layer headers are stored and, once all three
 * are known, concatenated into CombinedInitData. Other units are queued in PendingSegments until a
 * VOP start code arrives, and its coding type then decides the frame. I-frames carry the combined
 * headers both in front of their data and as SpecInitData, while P-frames are dropped until the
 * first I-frame. ProcessData hands each built frame to FrameCallback, which must be set first.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class Mpeg4FrameParser
{
	protected IBytesMemoryManager MemoryManager;
	public FrameReceivedHandler FrameCallback;

	protected RawFrame[] FrameBuffer;
	protected long LastTimestamp;
	protected long FrameTimeBase;
	protected long ElapsedTicks;

	public Mpeg4FrameParser()
	{
		MemoryManager = Hub.GetBytesMemoryManagerFactory().CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
		FrameBuffer = new RawFrame[512];
	}

	/// <summary>
	/// Makes the parser wait for new headers and a new I-frame. GovCounter keeps its value until
	/// the next I-frame resets it.
	/// </summary>
	public virtual void Reset()
	{
		AwaitingKeyFrame = true;
		SequenceHeader = null;
		VisualObjectHeader = null;
		VideoObjectLayerHeader = null;
		CombinedInitData = null;
		PendingSegments.Clear();
	}

	/// <summary>
	/// Собрать массив из параметров видеопотока
	/// </summary>
	private void VolGovVop()
	{
		// Concatenates in the order sequence, visual object, video object layer. With lengths 5, 9
		// and 18, the result is 32 bytes.
		CombinedInitData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
		Buffer.BlockCopy(SequenceHeader, 0, CombinedInitData, 0, SequenceHeader.Length);
		Buffer.BlockCopy(VisualObjectHeader, 0, CombinedInitData, SequenceHeader.Length, VisualObjectHeader.Length);
		Buffer.BlockCopy(VideoObjectLayerHeader, 0, CombinedInitData, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
	}

	/// <summary>
	/// Sums the lengths first, then copies into one array of exactly that size. An I-frame with 32
	/// header bytes and segments of 10 and 4000 bytes gives 4042 bytes, with headers first and
	/// segments in arrival order.
	/// </summary>
	private IReferencedBytes GetFrameData(bool bIFrame)
	{
		int nFrameDataLenth = 0;

		if (bIFrame)
		{
			nFrameDataLenth += CombinedInitData.Length;
		}

		foreach (ByteArrayHelpers.BufferedSegment f in PendingSegments)
		{
			nFrameDataLenth += f.DataLength;
		}

		byte[] data = null;

		data = new byte[nFrameDataLenth];

		int frameOffset = 0;

		if (bIFrame)
		{
			System.Buffer.BlockCopy(CombinedInitData, 0, data, frameOffset, CombinedInitData.Length);
			frameOffset += CombinedInitData.Length;
		}

		foreach (ByteArrayHelpers.BufferedSegment f in PendingSegments)
		{
			System.Buffer.BlockCopy(f.Data, f.DataIndex, data, frameOffset, f.DataLength);
			frameOffset += f.DataLength;
		}

		return MemoryManager.CreateReferencedBytesFrom(data);
	}

	/// <summary>
	/// Фильтр проходящих кадров
	/// Собирает GOV,VOL и VOP в буфера для I-Frame
	/// </summary>
	public void ProcessData(byte[] r_b, int r_nOffset, int r_nCount, Guid r_guidPackageID, ref long r_lngFrameTimeStamp)
	{
		// Only non-null results reach FrameCallback, and exceptions from the filter pass straight
		// to the caller.
		RawMPEG4Frame r_fr = On359FrameFilterEx(r_b, r_nOffset, r_nCount, r_guidPackageID, ref r_lngFrameTimeStamp);
		if (r_fr != null)
		{
			FrameCallback.Invoke(r_fr);
		}
	}

	protected RawMPEG4Frame On359FrameFilterEx(byte[] r_b, int r_nOffset, int r_nCount, Guid r_guidPackageID, ref long r_lngFrameTimeStamp)
	{
		RawMPEG4Frame p_rawMpeg4frame = null;

		// A unit needs at least the three-byte prefix and the start code byte, and its count must
		// fit in the buffer after the offset. Anything else is ignored.
		if (!(r_b != null && r_nCount >= 4 && ((r_b.Length - r_nOffset) >= r_nCount)))
		{
			return p_rawMpeg4frame;
		}

		int nStartCodeType = r_b[r_nOffset + 3];

		// 176 and 181 are the visual object sequence and visual object start codes, and 32 to 47
		// are the video object layer start codes.
		bool bHeader = nStartCodeType == 176 || nStartCodeType == 181 || (nStartCodeType >= 32 && nStartCodeType <= 47);

		if (bHeader)
		{
			bool bChanged = false;

			if (nStartCodeType == 176)
			{
				// A header is replaced only when its bytes differ. A private copy is kept, so
				// later changes to r_b do not touch it.
				if (!ByteArrayHelpers.IsEqual(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, r_b, r_nOffset, r_nCount))
				{
					SequenceHeader = new byte[r_nCount];
					Array.Copy(r_b, r_nOffset, SequenceHeader, 0, r_nCount);
					bChanged = true;
				}
			}
			else if (nStartCodeType == 181)
			{
				if (!ByteArrayHelpers.IsEqual(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, r_b, r_nOffset, r_nCount))
				{
					VisualObjectHeader = new byte[r_nCount];
					Array.Copy(r_b, r_nOffset, VisualObjectHeader, 0, r_nCount);
					bChanged = true;
				}
			}
			else
			{
				if (!ByteArrayHelpers.IsEqual(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, r_b, r_nOffset, r_nCount))
				{
					VideoObjectLayerHeader = new byte[r_nCount];
					Array.Copy(r_b, r_nOffset, VideoObjectLayerHeader, 0, r_nCount);
					bChanged = true;
				}
			}

			if (bChanged && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null && SequenceHeader.Length > 0 && VisualObjectHeader.Length > 0 && VideoObjectLayerHeader.Length > 0)
			{
				VolGovVop();
			}

			return p_rawMpeg4frame;
		}

		// Picture data that arrives before the first complete header set is dropped without being
		// queued.
		if (CombinedInitData == null)
		{
			return p_rawMpeg4frame;
		}

		/// добавить кадр
		PendingSegments.Add(new ByteArrayHelpers.BufferedSegment(r_b, r_nOffset, r_nCount));

		// 182 is the VOP start code. The unit just queued is the picture itself, so the frame
		// covers everything queued since the last VOP. A VOP shorter than 5 bytes stays queued.
		if (nStartCodeType == 182)
		{
			if (r_nCount < 5)
			{
				return p_rawMpeg4frame;
			}

			// The top two bits of the byte after the start code are the coding type: 0 is I, 1 is
			// P, 2 is B and 3 is S. The default case can therefore only be 3.
			int nFrameType = r_b[r_nOffset + 4] >> 6;

			switch (nFrameType)
			{
				// P - frame
				case 1:
					if (!AwaitingKeyFrame)
					{
						RawMPEG4PFrame p_rawFrameData = new RawMPEG4PFrame();
						p_rawFrameData.UndecodedRefData = GetFrameData(false);
						PendingSegments.Clear();
						p_rawMpeg4frame = CheckGovSize(p_rawFrameData);
					}
					else
					{
						PendingSegments.Clear();
					}

					break;

				// I - Frame
				case 0:
					RawMPEG4IFrame p_rawMpeg4IFrame = new RawMPEG4IFrame();
					p_rawMpeg4IFrame.UndecodedRefData = GetFrameData(true);
					p_rawMpeg4frame = ApplyInitData(p_rawMpeg4IFrame);
					AwaitingKeyFrame = false;
					break;

				// B - Frame
				case 2:
					// B and S frames raise an exception that reaches the ProcessData caller.
					// Pending segments are cleared before the exception is raised.
					PendingSegments.Clear();
					throw new Exception("Неверный тип КАДРА : тип кадра = B");

				default:
					PendingSegments.Clear();
					throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
			}

			PendingSegments.Clear();
		}

		return p_rawMpeg4frame;
	}

	protected RawMPEG4IFrame ApplyInitData(RawMPEG4IFrame r_In_RawMPEG4Frame)
	{
		GovCounter = 0;
		r_In_RawMPEG4Frame.SpecInitData = CombinedInitData;
		return r_In_RawMPEG4Frame;
	}

	/// <summary>
	/// Counts P-frames since the last I-frame. With MaxGovSize 30, the 31st one throws, and by then
	/// the queue has already been cleared.
	/// </summary>
	protected RawMPEG4PFrame CheckGovSize(RawMPEG4PFrame r_In_RawMPEG4Frame)
	{
		if (++GovCounter > CameraSettings.MaxGovSize)
		{
			throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		}

		return r_In_RawMPEG4Frame;
	}


	public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

	/// <summary>
	/// Если false то ожидает I-Frame, когда ожидает I-Frame, все P-Frame отбрасываются
	/// </summary>
	protected bool AwaitingKeyFrame = true;
	protected List<ByteArrayHelpers.BufferedSegment> PendingSegments = new List<ByteArrayHelpers.BufferedSegment>();

	protected long GovCounter;

	protected byte[] SequenceHeader;
	protected byte[] VisualObjectHeader;
	protected byte[] VideoObjectLayerHeader;

	/// <summary>
	/// Уже заполненный буфер, хранит информацию о полученном I-Frame
	/// </summary>
	protected byte[] CombinedInitData;
}
