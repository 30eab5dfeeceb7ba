using System;
using System.Collections.Generic;

/// <summary>
/// The buffers one stream decodes its frames into, so that a frame's decoded data can reuse the memory of an
/// earlier frame's: at most maxCount buffers are kept for reuse, a buffer given back beyond that is dropped.
/// </summary>
public class DataBuffers<T> where T : class
{
	private int _maxCount;
	private readonly Stack<T> _free = new Stack<T>();

	public DataBuffers(int maxCount)
	{
		if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));
		_maxCount = maxCount;
	}

	/// <summary>
	/// A buffer given back earlier, or null when none is free (the decoder then makes one).
	/// </summary>
	public T Take()
	{
		lock (_free)
		{
			return _free.Count > 0 ? _free.Pop() : null;
		}
	}

	/// <summary>
	/// Keeps at most maxCount buffers for reuse from now on (the stream's subscribers may hold that many frames).
	/// </summary>
	public void ChangeBuffersCount(int maxCount)
	{
		if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));
		lock (_free)
		{
			_maxCount = maxCount;
			while (_free.Count > _maxCount)
				_free.Pop();
		}
	}

	/// <summary>
	/// Drops the buffers kept for reuse (the stream stopped decoding).
	/// </summary>
	public void ClearBuffers()
	{
		lock (_free)
		{
			_free.Clear();
		}
	}

	public void GiveBack(T buffer)
	{
		if (buffer == null)
			return;
		lock (_free)
		{
			if (_free.Count < _maxCount)
				_free.Push(buffer);
		}
	}
}

/// <summary>
/// The byte-array buffers of one stream (decoded blocks, BGR, YCbCr pictures).
/// </summary>
public class BytesBuffers : DataBuffers<byte[]>
{
	public BytesBuffers(int maxCount) : base(maxCount)
	{
	}
}

/// <summary>
/// One frame's hold on a buffer of its stream: Acquire takes a free buffer for decoding into, Update keeps what the
/// decoding produced (a new buffer or the one taken), Dispose gives the buffer back to the stream.
/// </summary>
public class ItemDataBuffer<T> : IDisposable where T : class
{
	private readonly DataBuffers<T> _buffers;
	private T _item;

	public ItemDataBuffer(DataBuffers<T> buffers)
	{
		_buffers = buffers ?? throw new ArgumentNullException(nameof(buffers));
	}

	public T Acquire()
	{
		lock (this)
		{
			if (_item == null)
				_item = _buffers.Take();
			return _item;
		}
	}

	public void Update(T item)
	{
		lock (this)
		{
			if (!ReferenceEquals(_item, item))
				_buffers.GiveBack(_item);
			_item = item;
		}
	}

	public void Dispose()
	{
		lock (this)
		{
			_buffers.GiveBack(_item);
			_item = null;
		}
	}
}
