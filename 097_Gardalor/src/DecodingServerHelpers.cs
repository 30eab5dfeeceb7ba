using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Gardalor
{
	/// <summary>
	/// Waiting on a wait handle without holding a thread: true once it is set, false after the timeout.
	/// </summary>
	internal static class WaitHandleExtensions
	{
		public static Task<bool> WaitOneAsync(this WaitHandle handle, int timeoutMilliseconds, CancellationToken cancellationToken)
		{
			var completion = new TaskCompletionSource<bool>();
			var registration = ThreadPool.RegisterWaitForSingleObject(handle,
				(state, timedOut) => completion.TrySetResult(!timedOut), null, timeoutMilliseconds, true);
			var cancellation = cancellationToken.Register(() => completion.TrySetCanceled());
			completion.Task.ContinueWith(t =>
			{
				registration.Unregister(null);
				cancellation.Dispose();
			}, TaskScheduler.Default);
			return completion.Task;
		}
	}

	/// <summary>
	/// Logs an exception that nothing else handles, with what was being done.
	/// </summary>
	internal static class ExceptionNoticeExtensions
	{
		public static void NoticeException(this Exception exception, string info)
		{
			ErrorLogger.LogUnexpectedException(exception, info);
		}
	}

	/// <summary>
	/// Unmanaged memory that the caller holds (a pinned array, for example): Length bytes from Ptr; disposing it
	/// releases nothing, the memory stays the caller's.
	/// </summary>
	internal sealed class UnsafeBytes : IUnsafeBytes
	{
		public UnsafeBytes(IntPtr ptr, int length)
		{
			Ptr = ptr;
			Length = length;
		}

		public IntPtr Ptr { get; }

		public int Length { get; }

		public IUnsafeBytes CreateSubBytes(int offset)
		{
			return new UnsafeBytes(Ptr + offset, Length - offset);
		}

		public void Dispose()
		{
		}
	}
}

/// <summary>
/// Makes the managers of pooled byte blocks that frame readers and writers take their buffers from.
/// </summary>
public static class BytesMemoryManagerFactory
{
	public static Gardalor.IBytesMemoryManager Create(long maxSize, int blockSize)
	{
		return new Gardalor.BytesMemoryManager(maxSize, blockSize);
	}
}

namespace Gardalor.DecodingServer.Exceptions
{
	/// <summary>
	/// Thrown by RawFramesReader when a raw frame read from shared memory cannot be deserialized; the cause is the
	/// inner exception.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	internal class RawFrameReaderException : Exception
	{
		public RawFrameReaderException(string message, Exception inner) : base(message, inner)
		{
		}

		protected RawFrameReaderException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
