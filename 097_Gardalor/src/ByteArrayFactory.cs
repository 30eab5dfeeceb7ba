using System;
using Gardalor;

/// <summary>
/// Turns byte arrays into referenced bytes and back, for frames made or decoded from plain arrays.
/// </summary>
public static class ByteArrayFactory
{
	private static readonly BytesMemoryManager Memory = new BytesMemoryManager(long.MaxValue, 1);

	/// <summary>
	/// Referenced bytes holding the bytes of the array.
	/// </summary>
	public static IReferencedBytes Create(byte[] bytes)
	{
		return Memory.CreateReferencedBytesFrom(bytes);
	}

	/// <summary>
	/// An array of its own holding the referenced bytes.
	/// </summary>
	public static byte[] CreateFrom(IReferencedBytes bytes)
	{
		var result = new byte[bytes.Length];
		Buffer.BlockCopy(bytes.Buffer, bytes.Offset, result, 0, bytes.Length);
		return result;
	}
}
