using System;

// ReSharper disable once CheckNamespace
internal sealed class FnvHasher
{
	/// <summary>
	/// Calculates the FNV-1a (32-bit) hash code of a string.
	/// </summary>
	/// <remarks>
	/// Guaranteed to be the same across NETFramework and NetCore.
	/// </remarks>
	internal static UInt32 ComputeHash(string str)
	{
		// A null string hashes to 0, whereas an empty string hashes to the offset basis.
		UInt32 rv = 0;
		if (str != null)
		{
			const UInt32 offset = 2166136261;
			const UInt32 prime = 16777619;
			rv = offset;
			for (int i = 0; i < str.Length; ++i)
			{
				// XOR before multiply is the 1a order; the cast keeps only the low 32 bits.
				rv = (UInt32)((str[i] ^ rv) * prime);
			}
		}
		return rv;
	}

}
