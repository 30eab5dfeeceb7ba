using System;

namespace Gardalor
{
	/// <summary>
	/// Data shared by reference between its users: each user holds its own copy of the reference and disposes it when
	/// done, and the data is freed when the last reference is disposed.
	/// </summary>
	public interface IReferencedData : IDisposable
	{
		IReferencedData CreateReferencedCopy();
	}
}
