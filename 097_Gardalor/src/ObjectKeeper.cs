using Gardalor;

/// <summary>
/// Keeps its own reference to the latest of a series of shared objects (the last decoded frame, for one): setting a
/// new one releases the one kept before, and readers get a reference of their own, which they dispose.
/// </summary>
internal class ObjectKeeper<T> where T : class, IReferencedData
{
	private readonly object _syncRoot = new object();
	private T _object;

	public ObjectKeeper(T initial)
	{
		_object = initial == null ? null : (T)initial.CreateReferencedCopy();
	}

	public void SetObject(T value)
	{
		var copy = value == null ? null : (T)value.CreateReferencedCopy();
		T old;
		lock (_syncRoot)
		{
			old = _object;
			_object = copy;
		}
		old?.Dispose();
	}

	/// <summary>
	/// A reference of the caller's own to the kept object, or null when none is kept.
	/// </summary>
	public T GetObjectCopy()
	{
		lock (_syncRoot)
			return _object == null ? null : (T)_object.CreateReferencedCopy();
	}

	public void ClearObject()
	{
		SetObject(null);
	}
}
