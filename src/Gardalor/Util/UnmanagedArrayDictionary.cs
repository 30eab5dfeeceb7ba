using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gardalor.Util
{
	/// <summary>
	/// A dictionary of struct arrays held outside the managed heap (one native block a key), as the archive's link
	/// caches keep their many small arrays. Used by FileLinkCache and FileLinkStore; not thread-safe,
	/// they lock around it.
	/// </summary>
	internal class UnmanagedArrayDictionary<TKey, TValue> where TValue : struct
	{
		private static readonly int ElementSize = Marshal.SizeOf(typeof(TValue));
		private readonly Dictionary<TKey, KeyValuePair<IntPtr, int>> _blocks = new Dictionary<TKey, KeyValuePair<IntPtr, int>>();

		public TValue[] this[TKey key]
		{
			set
			{
				Remove(key);
				IntPtr block = Marshal.AllocHGlobal(Math.Max(1, value.Length * ElementSize));
				for (int i = 0; i < value.Length; i++)
				{
					Marshal.StructureToPtr(value[i], block + i * ElementSize, false);
				}
				_blocks[key] = new KeyValuePair<IntPtr, int>(block, value.Length);
			}
		}

		public bool TryGetValue(TKey key, out TValue[] value)
		{
			KeyValuePair<IntPtr, int> block;
			if (!_blocks.TryGetValue(key, out block))
			{
				value = null;
				return false;
			}
			value = new TValue[block.Value];
			for (int i = 0; i < block.Value; i++)
			{
				value[i] = (TValue)Marshal.PtrToStructure(block.Key + i * ElementSize, typeof(TValue));
			}
			return true;
		}

		public bool Remove(TKey key)
		{
			KeyValuePair<IntPtr, int> block;
			if (!_blocks.TryGetValue(key, out block))
			{
				return false;
			}
			Marshal.FreeHGlobal(block.Key);
			return _blocks.Remove(key);
		}
	}
}
