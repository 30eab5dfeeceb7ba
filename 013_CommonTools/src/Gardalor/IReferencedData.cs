using System;

namespace Gardalor
{
	/// <summary>
	/// Data held by reference count: each copy is a new reference to the same data, and Dispose
	/// drops one reference (queues dispose the items they drop).
	/// </summary>
	public interface IReferencedData : IDisposable
	{
		IReferencedData CreateReferencedCopy();
	}
}
