/*
 * Assembles MPEG-4 video frames from units pushed one at a time, each typed by its byte at
 * offset+3. Header units of three kinds are kept as copies and, once all three are present, are
 * joined into ConfigData. Other units are queued in PendingSegments, and a unit of type 182 closes
 * the frame. At that point the queue is copied into one buffer, wrapped by the memory manager and
 * raised through FrameReceived. I-frames carry ConfigData ahead of their data and reset the
 * P-frame count that ValidateGovLength checks against CameraSettings.MaxGovSize.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames.Video;

public class Mpeg4FrameAssembler4
{
	public Mpeg4FrameAssembler4()
	{
		memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
		frameBuffer = new Gardalor.Frames.RawFrame[512];
	}

	public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);
	/// <summary>
	/// PushData invokes this directly for each completed frame, so it must be assigned before the
	/// first frame completes.
	/// </summary>
	public FrameReceivedHandler FrameReceived;

	protected IBytesMemoryManager memoryManager;
	protected byte[] ConfigData;
	protected Gardalor.Frames.RawFrame[] frameBuffer;
	protected long FirstSeenTicks;
	protected long frameRefTime;
	protected long lastIFrameNumber;
	protected long GovCounter;
	protected byte[] VisualSequenceHeader;
	protected byte[] VideoLayerHeader;
	protected byte[] VideoObjectHeader;
	/// <summary>
	/// Stays true until the first I-frame, so P-frames arriving before it are dropped along with
	/// their queued units.
	/// </summary>
	protected bool AwaitingKeyFrame = true;
	protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();

	public virtual void Reset()
	{
		// After Reset, other units are ignored until all three headers arrive again, and P-frames
		// are ignored until the next I-frame.
		AwaitingKeyFrame = true;
		VisualSequenceHeader = null;
		VideoLayerHeader = null;
		VideoObjectHeader = null;
		ConfigData = null;
		PendingSegments.Clear();
	}

	private void AssignSpecInitData()
	{
		// Joins the headers in a fixed order into a newly allocated array, so I-frames already
		// holding the previous ConfigData keep it unchanged.
		ConfigData = new byte[VisualSequenceHeader.Length + VideoLayerHeader.Length + VideoObjectHeader.Length];
		Buffer.BlockCopy(VisualSequenceHeader, 0, ConfigData, 0, VisualSequenceHeader.Length);
		Buffer.BlockCopy(VideoLayerHeader, 0, ConfigData, VisualSequenceHeader.Length, VideoLayerHeader.Length);
		Buffer.BlockCopy(VideoObjectHeader, 0, ConfigData, VisualSequenceHeader.Length + VideoLayerHeader.Length, VideoObjectHeader.Length);
	}

	/// <summary>
	/// Собирает накопленные части кадра в один буфер
	/// </summary>
	/// <param name="isIFrame">Кадр I</param>
	/// <returns></returns>
	private IReferencedBytes GetGovFrameFlow(bool isIFrame)
	{
		// I frame
		int fullLen = 0;
		// For an I-frame ConfigData comes first: with 30 bytes of ConfigData and queued units of
		// 100 and 2000 bytes, the buffer is 2130 bytes, headers first and then the units in
		// arrival order.
		if (isIFrame)
		{
			fullLen += ConfigData.Length;
		}

		foreach (var kvp in PendingSegments)
		{
			fullLen += kvp.Length;
		}

		byte[] fullDataBuf = null;
		fullDataBuf = new byte[fullLen];

		int outOffset = 0;
		if (isIFrame)
		{
			// Заголовки потока
			Buffer.BlockCopy(ConfigData, 0, fullDataBuf, outOffset, ConfigData.Length);
			outOffset += ConfigData.Length;
		}

		foreach (var kvp in PendingSegments)
		{
			Buffer.BlockCopy(kvp.Data, kvp.Offset, fullDataBuf, outOffset, kvp.Length);
			outOffset += kvp.Length;
		}

		// Создаем ссылку
		IReferencedBytes frameDataFlow = memoryManager.CreateReferencedBytesFrom(fullDataBuf);
		return frameDataFlow;
	}

	/// <summary>
	/// парсит фреймы и вызывает событие FrameReceived при приеме фрейма
	/// </summary>
	public void PushData(byte[] data, int offset, int length, Guid sid, ref long number)
	{
		Gardalor.Frames.Video.RawMPEG4Frame mpeg4Frame = ParseFrame(data, offset, length, sid, ref number);
		if (mpeg4Frame != null)
			FrameReceived(mpeg4Frame);
	}

	protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid sid, ref long number)
	{
		Gardalor.Frames.Video.RawMPEG4Frame mpeg4Frame = null;

		if (data == null)
			return mpeg4Frame;

		// A unit shorter than four bytes has no type byte, and one running past the end of data is
		// rejected; both return null without touching state.
		if (length < 4)
			return mpeg4Frame;

		if (data.Length - offset < length)
			return mpeg4Frame;

		int type = data[offset + 3];
		switch (type)
		{
			case 0xB0:
			case 0xB5:
			case 0x20:
			case 0x21:
			case 0x22:
			case 0x23:
			case 0x24:
			case 0x25:
			case 0x26:
			case 0x27:
			case 0x28:
			case 0x29:
			case 0x2A:
			case 0x2B:
			case 0x2C:
			case 0x2D:
			case 0x2E:
			case 0x2F:
				{
					bool assign = false;
					if (type == 0xB0)
					{
						// A new copy is taken only when the unit differs from the stored header,
						// so a repeated identical header does not rebuild ConfigData.
						if (!ByteSearch.RangeEquals(VisualSequenceHeader, 0, (VisualSequenceHeader != null ? VisualSequenceHeader.Length : 0), data, offset, length))
						{
							VisualSequenceHeader = new byte[length];
							Array.Copy(data, offset, VisualSequenceHeader, 0, length);
							assign = true;
						}
					}
					else if (type == 0xB5)
					{
						if (!ByteSearch.RangeEquals(VideoLayerHeader, 0, (VideoLayerHeader != null ? VideoLayerHeader.Length : 0), data, offset, length))
						{
							VideoLayerHeader = new byte[length];
							Array.Copy(data, offset, VideoLayerHeader, 0, length);
							assign = true;
						}
					}
					else
					{
						if (!ByteSearch.RangeEquals(VideoObjectHeader, 0, (VideoObjectHeader != null ? VideoObjectHeader.Length : 0), data, offset, length))
						{
							VideoObjectHeader = new byte[length];
							Array.Copy(data, offset, VideoObjectHeader, 0, length);
							assign = true;
						}
					}
					if (assign && VisualSequenceHeader != null && VideoLayerHeader != null && VideoObjectHeader != null)
					{
						if (VisualSequenceHeader.Length > 0 && VideoLayerHeader.Length > 0 && VideoObjectHeader.Length > 0)
						{
							AssignSpecInitData();
						}
					}
				}
				break;
			default:
				// Before ConfigData exists, non-header units are discarded, so no frame can be
				// emitted without headers.
				if (ConfigData != null)
				{
					PendingSegments.Add(new ByteSearch.ByteSegment(data, offset, length));
					if (type == 182)
					{
						// A closing unit of exactly four bytes has already been queued and stays
						// queued, and no frame is returned.
						if (length < 5)
							return mpeg4Frame;
						int frameTypeByte = data[offset + 4];
						// The frame type is the top two bits of the next byte: 0x45 gives 1 (P),
						// 0x05 gives 0 (I) and 0x85 gives 2 (B).
						int frameType = (frameTypeByte >> 6) & 0x3;
						switch (frameType)
						{
							case 1: // P
								if (!AwaitingKeyFrame)
								{
									RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
									pFrame.UndecodedRefData = GetGovFrameFlow(false);
									PendingSegments.Clear();
									// The queue is cleared before the length check, so when the
									// check throws, the units of this frame are already gone.
									mpeg4Frame = ValidateGovLength(pFrame);
								}
								else
									PendingSegments.Clear();
								break;
							case 0: // I
								RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
								iFrame.UndecodedRefData = GetGovFrameFlow(true);
								mpeg4Frame = SetMpegIFrameNumber(iFrame);
								AwaitingKeyFrame = false;
								break;
							case 2: // B
								// B frames and type 3 clear the pending segments and throw out
								// of PushData.
								PendingSegments.Clear();
								throw new Exception("Неверный тип КАДРА : тип кадра = B");
							default:
								PendingSegments.Clear();
								throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
						}

						PendingSegments.Clear();
					}
				}
				break;
		}

		return mpeg4Frame;
	}

	protected RawMPEG4IFrame SetMpegIFrameNumber(RawMPEG4IFrame frame)
	{
		GovCounter = 0;

		frame.SpecInitData = ConfigData;
		return frame;
	}

	/// <summary>
	/// GovCounter counts P-frames since the last I-frame. With MaxGovSize 30 the 31st P-frame
	/// throws, and each later P-frame throws too until an I-frame resets the count.
	/// </summary>
	protected RawMPEG4PFrame ValidateGovLength(RawMPEG4PFrame frame)
	{
		// Количество гувов увеличилось
		if (++GovCounter > CameraSettings.MaxGovSize)
			throw new ApplicationException(string.Format("Слишком большой размер GOV (более {0}), уменьшите размер GOV в настройке камеры.", CameraSettings.MaxGovSize));

		return frame;
	}
}
