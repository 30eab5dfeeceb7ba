internal sealed class FnvHash
{
	// FNV-1a, 32-bit
	internal static uint ComputeHash(string str)
	{
		// Null maps to 0; the empty string returns the offset basis.
		if (str == null)
		{
			return 0;
		}
		uint hash = 2166136261; // FNV offset_basis
		for (int i = 0; i < str.Length; i++)
		{
			// XORing
			hash ^= str[i];
			// Multiply
			hash *= 16777619; // FNV prime
		}
		return hash;
	}
}
