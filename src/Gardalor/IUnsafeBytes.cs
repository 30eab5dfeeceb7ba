using System;

namespace Gardalor
{
	/// <summary>
	/// A window of unmanaged memory (a mapped shared-memory block, for example): Length bytes from Ptr.
	/// </summary>
	public interface IUnsafeBytes : IDisposable
	{
		IntPtr Ptr { get; }

		int Length { get; }

		/// <summary>
		/// The same memory from offset on, to its end.
		/// </summary>
		IUnsafeBytes CreateSubBytes(int offset);
	}
}
