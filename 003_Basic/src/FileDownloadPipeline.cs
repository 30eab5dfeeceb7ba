/*
 * Runs a background thread that asks the subclass for files newer than a given time, downloads
 * each into a managed byte block and queues it, while a consumer pulls files through GetNextFile.
 * Start must come before GetNextFile. Stop sets the stop flag, clears the queue, wakes a blocked
 * producer and frees the memory manager. Producer and consumer share the queue, the drained event
 * that throttles the producer, and the finished event with the error and end flags that release
 * the consumer's waits.
 */
using System.Threading;
using Gardalor;
using Basic.Exceptions;
using Basic.Queues;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Basic.Device.Storage.SD;

public abstract class FileDownloadPipeline
{
	/// <summary>
	/// 32 MiB of queued file data; AdjustQueueSize turns it into a file count.
	/// </summary>
	private const int MaxQueueBytes = 33554432;

	private IBytesMemoryManager _memoryManager;

	private WorkerThread _workerThread;

	private ByteStreamBuffer _buffer;

	/// <summary>
	/// GetNextFile waits on both the queue's handle and the finished event, so it wakes on either.
	/// </summary>
	private readonly WaitHandle[] _waitHandles;

	/// <summary>
	/// Capacity starts at 1; AdjustQueueSize resets it from the first file's length.
	/// </summary>
	private readonly DataQueue<DownloadedFile> _fileQueue =
		new DataQueue<DownloadedFile>(1, false, false);

	private readonly ManualResetEvent _queueDrainedEvent = new ManualResetEvent(false);

	private readonly ManualResetEvent _finishedEvent = new ManualResetEvent(false);

	private bool _isFirstFile;

	private bool _noMoreFiles;

	private bool _hasError;

	/// <summary>
	/// 4 MiB slice for reading each response stream.
	/// </summary>
	private readonly byte[] _readBuffer = new byte[0x400000];

	private bool _isStopped;

	protected FileDownloadPipeline()
	{
		this._waitHandles = new WaitHandle[]
		{
			this._fileQueue.GetWaitHandle(),
			this._finishedEvent
		};
	}

	protected abstract int GetChunkCount();

	protected abstract System.Net.WebResponse OpenDownload(RemoteFileInfo fileInfo);

	protected abstract List<RemoteFileInfo> GetFilesSince(DateTime since);

	private void DownloadFiles(IEnumerable<RemoteFileInfo> files)
	{
		foreach (RemoteFileInfo info in files)
		{
			// Stop is checked before each file, so a stop takes effect between downloads, not
			// during one.
			if (this._isStopped)
			{
				return;
			}
			IReferencedBytes referencedBytes;
			try
			{
				referencedBytes = this.DownloadFile(info);
				if (referencedBytes == null)
				{
					throw new NoNullAllowedException("Метод закачки файла вернул null");
				}
			}
			catch (FileUnavailableException e)
			{
				LogFacade.LogExceptionMessage(e,
					$"Произошла ошибка при скачивании файла: {info.FileName} - файл недоступен");
				// An unavailable file is logged and skipped; the rest of the list still downloads.
				continue;
			}

			// Only the first file downloaded after Start sets the queue capacity.
			if (this._isFirstFile)
			{
				this._isFirstFile = false;
				this.AdjustQueueSize(referencedBytes);
			}

			// DownloadedFile keeps the bytes from CreateReferencedBytesCopy, so the downloaded
			// block is disposed here once it is enqueued.
			using (referencedBytes)
			{
				this._fileQueue.Enqueue(new DownloadedFile(info, referencedBytes));
			}

			this._queueDrainedEvent.Reset();
			// After each enqueue the producer blocks until the count is at most half the capacity;
			// with MaxSize 8 it waits while more than 4 files are queued. Each dequeue and Stop
			// set the event so the count is checked again.
			while (this._fileQueue.Count > this._fileQueue.MaxSize / 2)
			{
				this._queueDrainedEvent.WaitOne();
				this._queueDrainedEvent.Reset();
			}
		}
	}

	private void DownloadLoop(ThreadContext context)
	{
		try
		{
			// Start passes the starting time as the thread state.
			var sinceTime = (DateTime) context.State;
			// The memory manager and stream buffer are built when no manager exists: on the first
			// run and after Stop has disposed it.
			if (this._memoryManager == null)
			{
				// A chunk count of 4 gives 16 MiB as the first argument and 4 MiB as the second;
				// the cast to long keeps the multiplication by 1024*1024 out of int range.
				var size = this.GetChunkCount();
				this._memoryManager =
					PluginHostHolder.Host.CreateBytesMemoryManager((long)(size * 4) * 1024 * 1024,
						size * 1024 * 1024);
				this._buffer = new ByteStreamBuffer(size);
			}

			var token = context.Token;
			while (!token.IsCancellationRequested && !this._isStopped)
			{
				var files = this.GetFilesSince(sinceTime);
				if (files == null)
				{
					throw new NoNullAllowedException("Метод получения списка файлов для закачки вернул null");
				}

				if (files.Count == 0)
				{
					this._noMoreFiles = true;
					this._finishedEvent.Set();
					break;
				}

				this.DownloadFiles(files);
				// The next query starts at the end time of the last listed file, so the list is
				// taken to be in time order.
				sinceTime = files.Last().EndTime;
			}
		}
		catch (Exception e)
		{
			// A ThreadAbortException leaves the error flag unset; any other exception marks the
			// error and releases waiting consumers.
			if (!(e is ThreadAbortException))
			{
				this._hasError = true;
				this._finishedEvent.Set();
			}

			LogFacade.LogExceptionMessage(e, "Произошла ошибка в потоке скачивания файлов");
		}
	}


	private void AdjustQueueSize(IReferencedBytes a)
	{
		// A 4 MiB first file gives 8 slots; a file over 32 MiB gives 0, which is raised to 1.
		this._fileQueue.MaxSize = MaxQueueBytes / a.Length;
		if (this._fileQueue.MaxSize == 0)
		{
			this._fileQueue.MaxSize = 1;
		}
	}

	public void Start(DateTime a)
	{
		this._hasError = false;
		this._isFirstFile = true;
		this._noMoreFiles = false;
		this._finishedEvent.Reset();
		this._isStopped = false;
		this._workerThread =
			WorkerThread.StartWithState(a,
				new ListenHandler(this.DownloadLoop), "FileDownloader");
	}

	public void Stop()
	{
		// A repeated call returns at once.
		if (this._isStopped) return;

		this._isStopped = true;
		this._fileQueue.Clear();
		// Wakes a producer blocked on back-pressure; the cleared queue ends its wait, and it then
		// sees the stop flag.
		this._queueDrainedEvent.Set();

		// The thread gets 15 seconds to end on its own before Stop is called on it.
		if (this._workerThread != null && !this._workerThread
			.JoinWithTimeout(15000))
		{
			this._workerThread.Stop();
		}

		if (this._memoryManager != null)
		{
			((IDisposable)this._memoryManager).Dispose();
			this._memoryManager = null;
		}
	}

	private IReferencedBytes DownloadFile(RemoteFileInfo a)
	{
		// The whole response is read into the shared stream buffer before any size check.
		using (var responseStream = this.OpenDownload(a).GetResponseStream())
		{
			if (responseStream == null)
			{
				throw new NoNullAllowedException("GetResponseStream вернул null");
			}

			int count;
			while ((count = responseStream.Read(this._readBuffer, 0,
				this._readBuffer.Length)) != 0)
			{
				this._buffer.Append(this._readBuffer, 0, count);
			}

			// An empty body counts as an unavailable file, which DownloadFiles skips.
			if (this._buffer.Length == 0)
			{
				throw new FileUnavailableException();
			}

			// With the default ExpectedSize of -1 this check never fires; a short body propagates
			// out as a connection error.
			if (this._buffer.Length < a.ExpectedSize)
			{
				throw new ConnectionException("Произошел разрыв соединения при закачке файла");
			}
		}

		var rxDataChunk = this._buffer.GetChunk();
		return this._memoryManager.CreateReferencedBytesFrom(rxDataChunk.Buffer,
			rxDataChunk.BeginOffset, rxDataChunk.Length);
	}

	public DownloadStatus GetNextFile(out DownloadedFile a)
	{
		return this.GetNextFile(60000, out a);
	}

	/// <summary>
	/// Waits up to a milliseconds for a queued file or the end of the thread.
	/// </summary>
	public Basic.Device.Storage.SD.DownloadStatus GetNextFile(int a, out DownloadedFile b)
	{
		b = null;
		// WaitAny returns WaitHandle.WaitTimeout, which is 258, when neither handle is signaled in
		// time.
		if (WaitHandle.WaitAny(this._waitHandles, a) == 258)
		{
			throw new TimeoutException("Не удалось получить следующий файл");
		}

		// Errors come before any files still queued.
		if (this._hasError)
		{
			throw new FileDownloaderException("Произошла ошибка в потоке закачки файлов");
		}

		// Files already queued are handed out first; NoMoreFiles comes only once the queue is
		// empty and the list has run out.
		if (this._fileQueue.Count == 0 && this._noMoreFiles)
		{
			return Basic.Device.Storage.SD.DownloadStatus.NoMoreFiles;
		}

		b = this._fileQueue.Dequeue();
		if (b == null)
		{
			throw new NullReferenceException("Прочитали нулевой элемент из очереди");
		}

		// Lets a throttled producer check the queue count again.
		this._queueDrainedEvent.Set();
		return Basic.Device.Storage.SD.DownloadStatus.Success;
	}
}
