/*
 * Registers a handler on a decoded-frame distributor at construction and writes each decoded
 * frame, with its status, into shared memory through a writer named by a freshly generated
 * subscriber id. One lock is shared by the handler and Dispose: once the disposed flag is set
 * under it, no further frame is written, and the writer is never disposed during a write. Dispose
 * cancels the token first, so a write waiting on it can stop and release the lock. It then unhooks
 * the handler, sets the flag, disposes the writer and serializer and raises Disposed.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.DecodingSystem;

internal class DecodingSubscriber : IDisposable
{
	#region Private Fields

	private readonly DecodedAsyncDistributor _decodedAsyncDistributor;
	private readonly DecodedFrameWriter _decodedFramesWriter;
	private readonly FrameConverter2 _dataSerializer;
	private readonly IMcLogger _errorsLogger;
	/// <summary>
	/// Read without the lock at the start of Dispose; volatile makes that read see the value last
	/// written by another thread.
	/// </summary>
	private volatile bool _isDisposed = false;
	private readonly CancellationTokenSource _stopAllActionsTokenSource = new CancellationTokenSource();
	private readonly object _lockDisposeAndDistributingObject = new object();
	private readonly Guid _subscriberId = Guid.NewGuid();
	private readonly int _decodingBuffersCount;

	#endregion

	public DecodingSubscriber(DecodedAsyncDistributor decodedAsyncDistributor
		, DecodingSubscriberParams subscriberParams
		, ISharedMemoryFactory sharedMemoryBuffersFactory
		, IMcLogger errorsLogger)
	{			
		if (decodedAsyncDistributor == null)
		{
			throw new ArgumentNullException("decodedAsyncDistributor");
		}
		if (subscriberParams == null) {
			throw new ArgumentNullException ("subscriberParams");
		}
		if (sharedMemoryBuffersFactory == null) {
			throw new ArgumentNullException ("sharedMemoryBuffersFactory");
		}
		if (errorsLogger == null) {
			throw new ArgumentNullException ("errorsLogger");
		}

		_decodedAsyncDistributor = decodedAsyncDistributor;
		_dataSerializer = new FrameConverter2 (subscriberParams.PostDecodingParameters);
		_decodedFramesWriter = new DecodedFrameWriter (
			_subscriberId
			, subscriberParams.PostDecodingParameters.DecodingBuffersCount
			, ServerConstants.MediumTimeout
			, _dataSerializer
			, sharedMemoryBuffersFactory);

		// The value exposed as BufferCount comes from the writer's FrameSize, not directly from
		// the requested DecodingBuffersCount.
		_decodingBuffersCount = _decodedFramesWriter.FrameSize;
		_errorsLogger = errorsLogger;

		// Registered last, after every field is assigned, so a frame delivered right after
		// registration finds the writer and logger ready.
		decodedAsyncDistributor.AddFrameDecodedHandler (OnNewDecodedFrame);
	}

	#region IDisposable Members

	public void Dispose ()
	{
		// Once the flag is set, later calls return here and do nothing.
		if (_isDisposed) {
			return;
		}
		_stopAllActionsTokenSource.Cancel ();
		_decodedAsyncDistributor.RemoveFrameDecodedHandler (OnNewDecodedFrame);
		// Taking the lock waits for any write in progress; after the flag is set, handler calls
		// return without writing, so the writer can be disposed below.
		lock (_lockDisposeAndDistributingObject) {
			_isDisposed = true;
		}
		_decodedFramesWriter.Dispose ();
		_dataSerializer.Dispose ();
		if (Disposed != null) {
			Disposed (this, EventArgs.Empty);
		}
	}

	#endregion

	#region Private Methods

	private void OnNewDecodedFrame (DecodedFrameStatus frameStatus, IDecodedFrame decodedFrame)
	{
		try {
			lock (_lockDisposeAndDistributingObject) {
				if (_isDisposed) {
					return;
				}
				// Holding the lock during the write means frames from concurrent handler calls are
				// written one at a time.
				_decodedFramesWriter.WriteFrameInto (frameStatus, decodedFrame, _stopAllActionsTokenSource.Token);
			}
		} catch (OperationCanceledException) {
			//при работе сессии это исключение со 100-тной вероятностью, из-за того что разрывается подключение
			//поэтому ни рассчитывать, ни сообщать о нем нет никакого смысла - молча проглатываем.
		} catch (TimeoutException error) {
			// Timeouts and other failures are logged per frame and swallowed, so one failed frame
			// does not stop later frames from being written.
			_errorsLogger.LogInfoException (error, "Таймаут при записи очередного продекодированного кадра");
		} catch (Exception error) {
			_errorsLogger.LogInfoException (error, "Произошла непредвиденная ошибка при записи продекодированного кадра");
		}
	}

	#endregion

	#region Public Properties

	public Guid SubscriberId {
		get {
			return _subscriberId;
		}
	}

	public int BufferCount {
		get {
			return _decodingBuffersCount;
		}
	}

	#endregion

	#region Public Events

	public event EventHandler Disposed;

	#endregion
}
