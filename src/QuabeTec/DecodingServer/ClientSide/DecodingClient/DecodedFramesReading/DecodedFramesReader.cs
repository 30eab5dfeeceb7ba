/*
 * Reads decoded frames that the decoding server puts in a named shared-memory file for one reader
 * id. Each record starts with a 4-byte status. TryReadFrame takes the next record, reads that
 * status, and deserializes a frame only when the status is Success, returning both in a
 * DecodedFrameReadingResult. Corrupted shared memory and serializer errors become
 * DecodedFrameReaderException.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.DecodedFramesReading;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingProviding;
using Gardalor.DecodingSystem;

/// <summary>
/// Frame is null unless Status is Success.
/// </summary>
internal struct DecodedFrameReadingResult
{
	private readonly DecodedFrameStatus _status;
	private readonly IDecodedFrame _frame;

	public DecodedFrameStatus Status
	{
		get { return _status; }
	}

	public IDecodedFrame Frame
	{
		get { return _frame; }
	}

	public DecodedFrameReadingResult(DecodedFrameStatus status, IDecodedFrame frame)
	{
		_status = status;
		_frame = frame;
	}
}

namespace QuabeTec.DecodingServer.ClientSide.DecodingClient.DecodedFramesReading
{
	[Serializable]
	[GardalorSerializable]
	internal class DecodedFrameReaderException : Exception
	{
		public DecodedFrameReaderException()
		{
		}

		public DecodedFrameReaderException(string message)
			: base(message)
		{
		}

		public DecodedFrameReaderException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected DecodedFrameReaderException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}
}

internal class DecodedFrameReader
{
	private readonly DecodedFrameSerializer _decodedFrameSerializer;
	private readonly IFrameReader _decodedFramesFile;

	public DecodedFrameReader(Guid readerId, int fileSize, int reservedBytesCount, ISharedMemoryFactory buffersFactory)
	{
		if (readerId == Guid.Empty) throw new ArgumentException("readerId");
		if (buffersFactory == null) throw new ArgumentNullException("buffersFactory");
		_decodedFrameSerializer = new DecodedFrameSerializer();
		// Opened, not created, so the server must already have made the file named after this
		// reader id.
		_decodedFramesFile = buffersFactory.CreateSharedMemoryReader(
			"DecodedFrames_" + readerId.ToString("N")
			, SharedMemoryFileMode.OpenExisting
			, fileSize
			, reservedBytesCount);
	}

	public void Close()
	{
		_decodedFramesFile.Dispose();
	}

	public bool TryReadFrame(out DecodedFrameReadingResult frame)
	{
		ISharedImage lck;

		try
		{
			// When no record is available, the method returns false and still sets frame to
			// ProcessingNotWillNeverFinish with no frame.
			if (!_decodedFramesFile.TryReadFrame(out lck))
			{
				frame = new DecodedFrameReadingResult(DecodedFrameStatus.ProcessingNotWillNeverFinish, null);
				return false;
			}

			using (lck)
				frame = ReadNextFrameInternal(lck);

			// True means a record was read, not that decoding succeeded, so callers must check
			// Status.
			return true;
		}
		catch (SharedMemoryAccessException exc)
		{
			throw new DecodedFrameReaderException("Файл разрушен сервером декодирования. Скорей всего сервер декодирования перезапустился.", exc);
		}
	}

	private DecodedFrameReadingResult ReadNextFrameInternal(ISharedImage fileLock)
	{
		DecodedFrameStatus sts;
		using (RefCountedByteView bytes = fileLock.GetPlaneData())
		{
			// A record shorter than the 4-byte status is reported as ProcessingNotWillNeverFinish
			// without being read.
			if (bytes.Length < 4)
				return new DecodedFrameReadingResult(DecodedFrameStatus.ProcessingNotWillNeverFinish, null);
			// Read in the machine's native byte order.
			sts = (DecodedFrameStatus)Marshal.ReadInt32(bytes.Ptr);
		}
		// For example, a record whose first 4 bytes hold Success is deserialized from a referenced
		// image made by passing 4, the size of the status; any other status returns a null frame.
		if (sts == DecodedFrameStatus.Success)
			using (ISharedImage resultRefBytes = fileLock.CreateReferencedImage(4))
			{
				try
				{
					IDecodedFrame frame = _decodedFrameSerializer.Deserialize(resultRefBytes);
					return new DecodedFrameReadingResult(sts, frame);
				}
				catch (DecodedFrameSerializerException exc)
				{
					throw new DecodedFrameReaderException("Ошибка при десериализации кадра", exc);
				}
			}
		return new DecodedFrameReadingResult(sts, null);
	}
}
