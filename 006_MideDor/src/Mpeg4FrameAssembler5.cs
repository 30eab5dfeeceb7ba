using System.Collections.Generic;
using System.Windows;
using System;
using System.Net.Sockets;
using MideDor.DevCon.Vidigi.Basic.Video;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Config;

public  class Mpeg4FrameAssembler5 {
	public delegate void FrameReceivedHandler(RawMPEG4Frame frame);
#region Поля

	/// <summary>
	/// Created in the constructor with 16 MiB and 512 KiB arguments, and here used only to wrap
	/// each assembled frame buffer.
	/// </summary>
	protected Gardalor.IBytesMemoryManager MemoryManager;

	/// <summary>
	/// ProcessBuffer invokes this field directly, so it must be assigned before the first frame is
	/// produced, or that call throws NullReferenceException.
	/// </summary>
	public FrameReceivedHandler FrameReceived;

#endregion


	/// <summary>
	/// Stays null until all three headers are known and non-empty. While it is null, every
	/// non-header unit is discarded.
	/// </summary>
	protected byte[] InitData;
	protected RawFrame[] RecentFrames;

	protected long ByteCounter;

	protected long TimestampOffset;

	protected long PreviousTimestamp;

	protected long GovFrameCount;  // счетчик P-кадров

	protected byte[] SequenceHeader;
	protected byte[] VisualObjectHeader;
	protected byte[] VideoObjectHeader;

	protected Boolean IsWaitingForKeyFrame = true;
	/// <summary>
	/// Holds every unit since the previous VOP, including the VOP itself. CollectFrameData copies
	/// these into one buffer.
	/// </summary>
	protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();

	public Mpeg4FrameAssembler5() {
		MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
		RecentFrames = new RawFrame[512];
	}

	public virtual void ResetState() {
		IsWaitingForKeyFrame = true;
		SequenceHeader = null;
		VisualObjectHeader = null;
		VideoObjectHeader = null;
		InitData = null;
		PendingChunks.Clear();
	}

	/// <summary>
	/// Headers are laid out back to back. For example, lengths of 18, 9 and 20 give 47 bytes, with
	/// the second header at offset 18 and the third at 27.
	/// </summary>
	private void BuildInitData() {
		InitData = new byte[SequenceHeader.Length
			+ VisualObjectHeader.Length + VideoObjectHeader.Length];
		Buffer.BlockCopy(SequenceHeader, 0, InitData, 0,
			SequenceHeader.Length);
		Buffer.BlockCopy(VisualObjectHeader, 0, InitData, SequenceHeader.Length,
			VisualObjectHeader.Length);
		Buffer.BlockCopy(VideoObjectHeader, 0, InitData, SequenceHeader.Length
			+ VisualObjectHeader.Length, VideoObjectHeader.Length);
	}

  private IReferencedBytes CollectFrameData(bool includeInitData) {
    int totalLength = 0;
    if (includeInitData) totalLength += InitData.Length;
    foreach (ByteSearch.ByteSegment segment in PendingChunks) totalLength += segment.Length;
    byte[] buffer = null;
    buffer = new byte[totalLength];
    int position = 0;
    if (includeInitData) {
      Buffer.BlockCopy(InitData, 0, buffer, position, InitData.Length);
      position += InitData.Length;
    }
    foreach (ByteSearch.ByteSegment segment in PendingChunks) {
      Buffer.BlockCopy(segment.Buffer, segment.Offset, buffer, position, segment.Length);
      position += segment.Length;
    }
    return MemoryManager.CreateReferencedBytesFrom(buffer);
  }

	public void ProcessBuffer(
		byte[] data, int offset, int length, Guid streamId, ref long timestamp
		) {
		RawMPEG4Frame frame = ParseFrame(data, offset, length, streamId, ref timestamp);
		if (frame != null) FrameReceived((RawMPEG4Frame) frame);
	}

	protected RawMPEG4Frame ParseFrame(
			byte[] data, int offset, int length, Guid streamId, ref long timestamp
		) {
		RawMPEG4Frame frame = null;
		// Rejects null data, units shorter than four bytes, and lengths running past the array.
		// Each of these returns null without changing any state.
		if(data == null || length < 4 || data.Length - offset < length) return frame;

		// The fourth byte is taken as the start code value. The three prefix bytes before it are
		// not checked.
		int startCode = data[offset + 3];
		if(startCode == 0xB0 || startCode == 0xB5 || (startCode >= 0x20 && startCode <= 0x2F)) {
			Boolean headerChanged = false;
			if(startCode == 0xB0) {
				// A header is copied only when it differs from the cached one. Identical repeats
				// therefore neither allocate nor rebuild InitData.
				if(!ByteSearch.RangeEquals(SequenceHeader, 0,
						SequenceHeader == null ? 0 : SequenceHeader.Length, data, offset, length)) {
					SequenceHeader = new byte[length];
					Array.Copy(data, offset, SequenceHeader, 0, length);
					headerChanged = true;
				}
			}
			else if(startCode == 0xB5) {
				if(!ByteSearch.RangeEquals(VisualObjectHeader, 0,
						VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, offset, length)) {
					VisualObjectHeader = new byte[length];
					Array.Copy(data, offset, VisualObjectHeader, 0, length);
					headerChanged = true;
				}
			}
			else {
				if(!ByteSearch.RangeEquals(VideoObjectHeader, 0,
						VideoObjectHeader == null ? 0 : VideoObjectHeader.Length, data, offset, length)) {
					VideoObjectHeader = new byte[length];
					Array.Copy(data, offset, VideoObjectHeader, 0, length);
					headerChanged = true;
				}
			}

			// Header units never enter PendingChunks and always return null, even when they
			// trigger a rebuild.
			if(headerChanged && SequenceHeader != null && VisualObjectHeader != null
					&& VideoObjectHeader != null && SequenceHeader.Length > 0
					&& VisualObjectHeader.Length > 0 && VideoObjectHeader.Length > 0) {
				BuildInitData();
			}
			return frame;
		}

		if(InitData == null) return frame;

		PendingChunks.Add(new ByteSearch.ByteSegment(data, offset, length));

		// Only a VOP completes a frame. Other units, such as a GOV header, stay queued and become
		// part of the next frame's data.
		if(startCode == 0xB6) {
			// A four-byte VOP has no coding-type byte. It stays queued, and no frame is produced.
			if(length < 5) return frame;

			// The top two bits of the byte after the start code give the coding type. For example,
			// 0x00 gives 0 (I), and 0x45 >> 6 gives 1 (P).
			int codingType = data[offset + 4] >> 6;
			switch (codingType) {
				case 0:
				RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
				((RawFrame)iFrame).UndecodedRefData = CollectFrameData(true);
				frame = CreateIFrame(iFrame);
				IsWaitingForKeyFrame = false;
				break;
				case 1:
				// While waiting for a key frame, P frame units are discarded rather than emitted.
				if(!IsWaitingForKeyFrame) {
					RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
					((RawFrame)pFrame).UndecodedRefData = CollectFrameData(false);
					PendingChunks.Clear();
					frame = CreatePFrame(pFrame);
				}
				else PendingChunks.Clear();
				break;
				case 2:
				// B frames and any other coding type throw, and the pending chunks are cleared
				// before the exception leaves.
				PendingChunks.Clear();
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
				default:
				PendingChunks.Clear();
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
			}

			PendingChunks.Clear();
		}

		return frame;
	}

	protected RawMPEG4IFrame CreateIFrame(RawMPEG4IFrame frame) {
		GovFrameCount = 0;
		((Gardalor.Frames.Video.RawVideoFrame)((RawFrame)frame)).SpecInitData = InitData;

		return frame;
	}

	protected RawMPEG4PFrame CreatePFrame(RawMPEG4PFrame frame) {
		// The counter is pre-incremented, so with MaxGovSize 30 the 30th P frame passes and the
		// 31st throws. The queue is already cleared by then, and that frame is lost.
		if (++GovFrameCount > CameraSettings.MaxGovSize) {
			// слишком большой размер gov
			throw new ApplicationException("Слишком большой размер GOV (более "
				+ CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		}
		return frame;
	}
}
